using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation;
using Lorlelio.SmartGraph3.BackgroundServices.DeviceManager.Implementation;
using Lorlelio.SmartGraph3.BackgroundServices.ProtocolManager.Implementation;
using Lorlelio.SmartGraph3.BackgroundServices.SmartGraph3API.Implementation;
using Lorlelio.SmartGraph3.BackgroundServices.UDPServer.Implementation;
using Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Implementation;
using Lorlelio.SmartGraph3.BackgroundServices.UserManager.Implementation;
using Lorlelio.SmartGraph3.BackgroundServices.UserSpecificConfigData.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.Implementation
{
    /// <summary>
    /// The engine of the process (the service, or the GUI in embedded mode): one instance that
    /// creates the sub-services in the order their constructors need, starts their threads and
    /// stops them. StartServices runs once; a later call finds the services running. StopServices
    /// clears the process-wide keep-running flag for good, so the engine is not restarted.
    /// </summary>
    public class SG3BackgroundServices : ISG3BackgroundServices
    {
        private static readonly SG3BackgroundServices m_instance = new SG3BackgroundServices();

        private const int THREAD_END_TIMEOUT_MS = 10000;

        private readonly object m_lock = new object();
        private bool m_started;
        private bool m_stopped;

        private SG3ProtocolManager m_protocol_manager;
        private DataStore m_data_store;
        private SG3DeviceManager m_device_manager;
        private UsbMonitorThread m_usb_monitor;
        private UDPServerThread m_udp_server;
        private SmartGraph3APIServer m_api_server;

        private SG3BackgroundServices()
        {
        }

        public static ISG3BackgroundServices Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Set before StartServices (embedded mode hands in the settings it read), or read by
        /// StartServices from the program's INI file.
        /// </summary>
        public IBackgroundSettings BackgroundSettings { get; set; }

        public IDeviceFactory DeviceFactory { get; private set; }

        public ISG3DataSource DataSource
        {
            get { return m_data_store; }
        }

        public ISG3USBMonitor USBMonitor
        {
            get { return m_usb_monitor; }
        }

        public ISG3DeviceManager DeviceManager
        {
            get { return m_device_manager; }
        }

        public ISG3ProtocolManager ProtocolManager
        {
            get { return m_protocol_manager; }
        }

        public ISG3UDPServer UDPServer
        {
            get { return m_udp_server; }
        }

        /// <summary>
        /// Runs on the port of the program settings in force when it is started.
        /// </summary>
        public ISmartGraph3APIServer SmartGraph3API
        {
            get { return m_api_server; }
        }

        public ISG3UserManager UserManager { get; private set; }

        public IUserSpecificConfigFileStore UserSpecificConfigFileStore { get; private set; }

        /// <summary>
        /// Returns whether the API runs (a port in use leaves it stopped).
        /// </summary>
        public bool StartSG3API()
        {
            if (m_api_server == null)
            {
                ErrorLog.WriteLog("{0}.{1}(): no API server", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return false;
            }
            try
            {
                m_api_server.StartAPI();
                return m_api_server.IsStarted;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
        }

        public bool StopSG3API()
        {
            if (m_api_server == null)
            {
                return false;
            }
            try
            {
                m_api_server.StopAPI();
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// service_base is null in embedded mode; the USB monitor then must not run as in the
        /// service (IPC setting UseService false). An exception leaves the engine half built and
        /// goes to the caller (the service start fails).
        /// </summary>
        public void StartServices(ISG3ServiceBase service_base)
        {
            lock (m_lock)
            {
                if (m_started)
                {
                    ErrorLog.WriteLog("{0}.{1}(): already started", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                    return;
                }
                m_started = true;

                ErrorLog.WriteLog("{0}.{1}(): starting (service: {2})", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, service_base != null);

                // settings: ReadBackgroundSettings also reads the program settings and so
                // configures the log
                if (BackgroundSettings == null)
                {
                    IBackgroundSettings background_settings = new BackgroundSetgs(new ProgSettings());
                    background_settings.ReadBackgroundSettings();
                    BackgroundSettings = background_settings;
                }
                IIPCSettings ipc_settings = new IPCSettings(BackgroundSettings.ProgramSettings);
                ipc_settings.ReadSettings();

                // the data store reports through the protocol manager from its constructor on
                m_protocol_manager = new SG3ProtocolManager(this);
                m_protocol_manager.AddEvent(null, false, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.ProgramStarted,
                    SG3ErrorCodeEnum.NoError, "", "", false, true);

                // the data store reads its device folders through the factory
                DeviceFactory = new DeviceFactory(this);
                m_data_store = new DataStore(this);

                UserManager = new SG3UserManager(this);
                UserSpecificConfigFileStore = new UserSpecificConfigFileStore(this);

                // answers from the data store; started below when the settings say so
                m_api_server = new SmartGraph3APIServer(this);

                // uses data store, factory and protocol manager, later the USB monitor and the UDP
                // server
                m_device_manager = new SG3DeviceManager(this);

                // their first scans use the data store and the device manager
                m_usb_monitor = new UsbMonitorThread(this, ipc_settings);
                m_udp_server = new UDPServerThread(m_data_store, m_protocol_manager, BackgroundSettings.DeviceSettings);

                m_usb_monitor.StartUSBMonitorThread(service_base);
                // its first scan goes to the device settings' UDPBroadcastAddress
                m_udp_server.StartUDPServerThread();
                m_device_manager.StartDeviceManagerThread();

                if (BackgroundSettings.ProgramSettings.SG3APIActive)
                {
                    StartSG3API();
                }

                ErrorLog.WriteLog("{0}.{1}(): started", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Stops the API, clears the keep-running flag (the UDP, USB, device manager and event
        /// loops end on it), ends the USB monitor pass, waits for the UDP and USB loops to end
        /// (the UDP loop closes its socket) and writes "program stopped".
        /// </summary>
        public void StopServices()
        {
            lock (m_lock)
            {
                if (!m_started || m_stopped)
                {
                    return;
                }
                m_stopped = true;

                ErrorLog.WriteLog("{0}.{1}(): stopping", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);

                StopSG3API();

                if (m_device_manager != null)
                {
                    m_device_manager.StopDeviceManagerThread();
                }

                AppCntl.Instance.ShutDown();

                if (m_usb_monitor != null && m_usb_monitor.ThreadStarted)
                {
                    m_usb_monitor.EndUSBMonitorThread();
                }

                // both loops look at the flag at least once a second
                Stopwatch watch = Stopwatch.StartNew();
                while ((m_udp_server != null && m_udp_server.ThreadStarted) || (m_usb_monitor != null && m_usb_monitor.ThreadStarted))
                {
                    if (watch.ElapsedMilliseconds > THREAD_END_TIMEOUT_MS)
                    {
                        ErrorLog.WriteLog("{0}.{1}(): UDP or USB thread still running", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                        break;
                    }
                    Thread.Sleep(50);
                }

                if (m_protocol_manager != null)
                {
                    m_protocol_manager.AddEvent(null, false, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.ProgramStopped,
                        SG3ErrorCodeEnum.NoError, "", "", false, true);
                }

                ErrorLog.WriteLog("{0}.{1}(): stopped", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
