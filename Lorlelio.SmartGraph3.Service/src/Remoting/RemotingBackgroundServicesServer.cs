/*
 * Exposes one shared background-service object to GUI clients through .NET Remoting and turns that
 * object's events into per-client event lists that clients poll. The constructor takes the
 * SG3BackgroundServices singleton and subscribes to five of its events; each handler wraps the
 * event arguments in an SG3BackgroundEvent and adds it to m_event_client_list, which clients read
 * through GetEvents and leave through Disconnect. Every other public method writes a debug line
 * when the RemotingInternal flag is active, then passes its arguments unchanged to the matching
 * sub-service of the singleton and returns its result. The finalizer removes the same five
 * handlers that the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Lorlelio.Tools.Logging;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Implementation;

using Lorlelio.SmartGraph3.BackgroundServices.Implementation;

namespace Lorlelio.SmartGraph3.Service.Remoting
{
    /// <summary>
    /// Derives from MarshalByRefObject so that remote callers get a proxy and their calls run here
    /// in the service process. Each IIPC interface is met by forwarding to the matching property of
    /// m_sg3_background_services (DataSource, USBMonitor, DeviceManager, ProtocolManager,
    /// UDPServer, UserManager, UserSpecificConfigFileStore), so adding a member to one of those
    /// interfaces means adding another forwarder here.
    /// </summary>
    public class RemotingBackgroundServicesServer : MarshalByRefObject,
        IIPCBackgroundServices,
        IIPCDataSource,
        IIPCUSBMonitor,
        IIPCDeviceManager,
        IIPCProtocolManager,
        IIPCUDPServer,
        IIPCSmartGraph3API,
        IIPCSmartGraphUserManager,
        IUserSpecificConfigFileStore
    {
        /// <summary>
        /// Set in the constructor to the process-wide singleton, so every instance of this server
        /// talks to the same background services. The finalizer sets it back to null.
        /// </summary>
        private ISG3BackgroundServices m_sg3_background_services;

        /// <summary>
        /// Created once per server instance and never replaced. Events are added without naming a
        /// client, but they are read and removed through methods that take a client, so this list
        /// is where the shared event stream meets per-client polling.
        /// </summary>
        private readonly SG3EventClientList m_event_client_list = new SG3EventClientList();

        /// <summary>
        /// Construction order matters: the singleton must be assigned before any event
        /// subscription, because each += line dereferences m_sg3_background_services.
        /// </summary>
        public RemotingBackgroundServicesServer()
        {
            // The flag check comes first, so the reflection calls and string building below cost
            // nothing when remoting debug output is off.
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                // The log prefix comes from reflection, so it stays right if the code is moved.
                // For a constructor, Name is ".ctor", so the line reads
                // "...Remoting.RemotingBackgroundServicesServer..ctor(): attaching services".
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): attaching services");
            }

            m_sg3_background_services = SG3BackgroundServices.Instance;
            // From here on, events raised by the singleton reach this instance's handlers and are
            // queued for clients. The five subscriptions must match the five removals in the
            // finalizer one for one.
            m_sg3_background_services.DataSource.DataChangeEvent += OnDataChangeEvent;
            m_sg3_background_services.USBMonitor.NewDeviceNeedsFirmware += OnNewDeviceNeedsFirmware;
            m_sg3_background_services.DeviceManager.DeviceStatusChangedEvent += OnDeviceStatusChanged;
            m_sg3_background_services.ProtocolManager.ProtocolEventAdded += OnProtocolEventAdded;
            m_sg3_background_services.UDPServer.UDPDeviceListChanged += OnUDPDeviceListChanged;
        }

        /// <summary>
        /// Runs on the finalizer thread, not on a client call. In this method
        /// MethodBase.GetCurrentMethod().Name gives "Finalize", so the log line ends in
        /// "Finalize(): removing services".
        /// </summary>
        ~RemotingBackgroundServicesServer()
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): removing services");
            }

            // Each -= mirrors a += in the constructor with the same handler method, so the
            // delegate matches and is removed from the singleton's event.
            m_sg3_background_services.DataSource.DataChangeEvent -= OnDataChangeEvent;
            m_sg3_background_services.USBMonitor.NewDeviceNeedsFirmware -= OnNewDeviceNeedsFirmware;
            m_sg3_background_services.DeviceManager.DeviceStatusChangedEvent -= OnDeviceStatusChanged;
            m_sg3_background_services.ProtocolManager.ProtocolEventAdded -= OnProtocolEventAdded;
            m_sg3_background_services.UDPServer.UDPDeviceListChanged -= OnUDPDeviceListChanged;

            // Cleared only after all five handlers are detached, because each removal above still
            // needs the reference.
            m_sg3_background_services = null;
        }

        /// <summary>
        /// Drops this client's entry from the event list. It does not touch the background
        /// services, and it writes no debug log, unlike the forwarders below.
        /// </summary>
        public void Disconnect(ISG3GuiClient client)
        {
            m_event_client_list.RemoveClient(client);
        }

        /// <summary>
        /// Poll entry point for a client: returns whatever the event list has collected for that
        /// client since the handlers began adding events. How entries are kept or cleared between
        /// calls is decided inside SG3EventClientList.
        /// </summary>
        public IList<ISG3BackgroundEvent> GetEvents(ISG3GuiClient client)
        {
            return m_event_client_list.GetEventsForClient(client);
        }

        /// <summary>
        /// Each of the five handlers below turns one kind of event argument into an
        /// SG3BackgroundEvent through the matching constructor overload, then adds it. The sender
        /// is dropped, so clients see only the argument data. All five share one event list, so
        /// events of different kinds reach clients in the order they were added.
        /// </summary>
        private void OnDataChangeEvent(object sender, IDeviceDataChangeEventArgs ea)
        {
            m_event_client_list.AddEvent(new SG3BackgroundEvent(ea));
        }

        /// <summary>
        /// Handles the USB monitor's firmware-needed notification and queues it like the other
        /// events.
        /// </summary>
        private void OnNewDeviceNeedsFirmware(object sender, INewDeviceNeedsFirmwareEventArguments ea)
        {
            m_event_client_list.AddEvent(new SG3BackgroundEvent(ea));
        }

        /// <summary>
        /// Queues device status changes from the device manager.
        /// </summary>
        private void OnDeviceStatusChanged(object sender, IDeviceStatusEventArgs ea)
        {
            m_event_client_list.AddEvent(new SG3BackgroundEvent(ea));
        }

        /// <summary>
        /// Here the handler argument is the protocol event itself, not an EventArgs wrapper, and it
        /// is wrapped directly.
        /// </summary>
        private void OnProtocolEventAdded(object sender, IProtocolEvent ea)
        {
            m_event_client_list.AddEvent(new SG3BackgroundEvent(ea));
        }

        /// <summary>
        /// Queues changes to the UDP device list so that clients know to fetch it again through
        /// GetUDPDeviceList.
        /// </summary>
        private void OnUDPDeviceListChanged(object sender, IUDPDeviceListChangedEventArguments ea)
        {
            m_event_client_list.AddEvent(new SG3BackgroundEvent(ea));
        }

        /// <summary>
        /// Returns the settings object currently held by the singleton. Any call that reaches this
        /// object over remoting gets the same settings that SetBackroundSettings last stored.
        /// </summary>
        public IBackgroundSettings GetBackgroundSettings()
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.BackgroundSettings;
        }

        /// <summary>
        /// The order is replace, then persist: the singleton holds the new settings before
        /// WriteBackgroundSettings runs, so readers in this process see the new values even while
        /// the write is in progress.
        /// </summary>
        public void SetBackroundSettings(IBackgroundSettings settings)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            m_sg3_background_services.BackgroundSettings = settings;
            settings.WriteBackgroundSettings();
        }

        /// <summary>
        /// The forwarders from here through InstallDemoData all go to the DataSource sub-service.
        /// The client argument is passed through so the data source can decide, per caller, what to
        /// return.
        /// </summary>
        public IDeviceList GetUserDevices(ISG3GuiClient client, ISG3User user)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.GetUserDevices(client,user);
        }

        public IDeviceList GetAllDevices(ISG3GuiClient client)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.GetAllDevices(client);
        }

        /// <summary>
        /// Looks a device up by its Guid. What comes back for an unknown id is decided by the data
        /// source.
        /// </summary>
        public IDevice GetDeviceBySG3Id(ISG3GuiClient client, Guid device_id)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.GetDeviceBySG3Id(client,device_id);
        }

        public ISensorChannel GetChannelBySG3ChannelId(ISG3GuiClient client, Guid sensor_id)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.GetChannelBySG3ChannelId(client, sensor_id);
        }

        /// <summary>
        /// The data source fills the device through the ref parameter. Passing it on as ref lets
        /// that assignment reach the remote caller together with the returned channel.
        /// </summary>
        public ISensorChannel GetChannelAndDeviceBySG3ChannelId(ISG3GuiClient client, Guid sensor_id, ref IDevice device)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.GetChannelAndDeviceBySG3ChannelId(client, sensor_id, ref device);
        }

        public bool DeleteDevice(ISG3GuiClient client, IDevice device)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.DeleteDevice(client,device);
        }

        /// <summary>
        /// The bool result and the ref DateTime come straight from the data source: the bool
        /// reports whether a time was found, and first_dt carries it back. The two Last... methods
        /// below follow the same pattern.
        /// </summary>
        public bool GetFirstValueDateTimeForSensor(ISensorChannel sensor, ref DateTime first_dt)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.GetFirstValueDateTimeForSensor(sensor, ref first_dt);
        }

        public bool GetLastValueDateTimeForSensor(ISensorChannel sensor, ref DateTime last_dt)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.GetLastValueDateTimeForSensor(sensor, ref last_dt);
        }

        public bool GetLastValueDateTimeForDevice(IDevice dev, ref DateTime last_dt)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.GetLastValueDateTimeForDevice(dev, ref last_dt);
        }

        /// <summary>
        /// value_list is an out parameter, so the data source must assign it on every path. The
        /// start_date and end_date range is passed through without being checked here.
        /// </summary>
        public bool ReadSensorValues(ISG3GuiClient client, Guid sensor_id, out ISensorValueList value_list, DateTime start_date, DateTime end_date)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.ReadSensorValues(client, sensor_id, out value_list, start_date, end_date);
        }

        /// <summary>
        /// invoke_change is passed unchanged, so whether the update raises a data change event,
        /// which would come back through OnDataChangeEvent into the client lists, is up to the data
        /// source.
        /// </summary>
        public void UpdateDevicePollParams(ISG3GuiClient client, IDevice device, bool invoke_change)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            m_sg3_background_services.DataSource.UpdateDevicePollParams(client, device, invoke_change);
        }

        /// <summary>
        /// Same invoke_change pass-through as UpdateDevicePollParams, plus the data source's
        /// success flag as the result.
        /// </summary>
        public bool SetDevice(ISG3GuiClient client, IDevice device, bool invoke_change)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.SetDevice(client,device,invoke_change);
        }

        /// <summary>
        /// Needs no client argument. The dummy device and the dummy channel below both come
        /// straight from the data source.
        /// </summary>
        public IDevice GetDummyDevice()
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.GetDummyDevice();
        }

        public ISensorChannel GetDummyChannel()
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DataSource.GetDummyChannel();
        }

        /// <summary>
        /// Forwards the client so the data source can tie the demo data to it.
        /// </summary>
        public void InstallDemoData(ISG3GuiClient client)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            m_sg3_background_services.DataSource.InstallDemoData(client);
        }

        /// <summary>
        /// The one USBMonitor call: it takes the device's numeric UInt64 id, not an IDevice, and
        /// needs no client.
        /// </summary>
        public bool GetDeviceIsConnected(UInt64 device_specific_id)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.USBMonitor.GetDeviceIsConnected(device_specific_id);
        }

        /// <summary>
        /// The forwarders from here through WriteBinaryDeviceConfig go to the DeviceManager. Device
        /// actions such as these may raise DeviceStatusChangedEvent, which comes back to clients
        /// through OnDeviceStatusChanged and GetEvents, not through the return value.
        /// </summary>
        public void AbortPoll(ISG3GuiClient client, IDevice device)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            m_sg3_background_services.DeviceManager.AbortPoll(client, device);
        }

        /// <summary>
        /// manual_action is passed through unchanged to ClearMemory and to the other device actions
        /// below, so each one can tell a user request from an automatic one.
        /// </summary>
        public bool ClearMemory(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.ClearMemory(client, dev, manual_action);
        }

        public bool ReadConfig(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.ReadConfig(client, dev, manual_action);
        }

        public bool Reset(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.Reset(client, dev, manual_action);
        }

        public bool SyncClock(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.SyncClock(client, dev, manual_action);
        }

        public bool GetCanConnectToDevice(ISG3GuiClient client, IDevice device)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.GetCanConnectToDevice(client, device);
        }

        public bool WriteConfigChanges(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.WriteConfigChanges(client, dev, manual_action);
        }

        public bool GetData(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.GetData(client, dev, manual_action);
        }

        /// <summary>
        /// Serial devices are addressed by SerialPortInfo instead of an IDevice.
        /// IdentifySerialDevice below uses the same form.
        /// </summary>
        public bool GetSerialDeviceData(ISG3GuiClient client, SerialPortInfo port_info, bool manual_action)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.GetSerialDeviceData(client, port_info, manual_action);
        }

        /// <summary>
        /// Host and port address a network device. direct_ip_connection defaults to false here and
        /// is always passed on explicitly, so the device manager sees the caller's value or false.
        /// </summary>
        public bool IdentifyDevice(ISG3GuiClient client, string host, ushort port, bool manual_action, bool direct_ip_connection = false)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.IdentifyDevice(client, host, port, manual_action, direct_ip_connection);
        }

        public bool IdentifySerialDevice(ISG3GuiClient client, SerialPortInfo port_info, bool manual_action)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.IdentifySerialDevice(client, port_info, manual_action);
        }

        public bool GetDeviceIsBusy(ISG3GuiClient client, IDevice device)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.GetDeviceIsBusy(client, device);
        }

        /// <summary>
        /// Installs firmware by numeric device id, for a device that is not yet an IDevice.
        /// UpdateDeviceFirmware below works on an existing IDevice.
        /// </summary>
        public bool InstallDeviceFirmware(ISG3GuiClient client, UInt64 device_id, IFirmwareUpdateFile firmware_file)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.InstallDeviceFirmware(client, device_id, firmware_file);
        }

        public bool UpdateDeviceFirmware(ISG3GuiClient client, IDevice dev, IFirmwareUpdateFile firmware_file)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.UpdateDeviceFirmware(client, dev, firmware_file);
        }

        /// <summary>
        /// The config file object is handed through as it is. What is read into it or written from
        /// it is decided by the device manager.
        /// </summary>
        public bool ReadBinaryDeviceConfig(ISG3GuiClient client, IDevice dev, IBinaryDeviceConfigFile config_file)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.ReadBinaryDeviceConfig(client, dev, config_file);
        }

        public bool WriteBinaryDeviceConfig(ISG3GuiClient client, IDevice dev, IBinaryDeviceConfigFile config_file)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.DeviceManager.WriteBinaryDeviceConfig(client, dev, config_file);
        }

        /// <summary>
        /// Ten parameters are passed to the ProtocolManager in the same order. log_event defaults
        /// to true. An event added here may come back to clients through ProtocolEventAdded and
        /// OnProtocolEventAdded.
        /// </summary>
        public void AddEvent(ISG3GuiClient client,
                             bool is_error,
                             ElementTypeEnum element_type, Guid element_id,
                             EventTypeEnum event_type, SG3ErrorCodeEnum sg3_error_code,
                             string additional_object_info, string additional_error_text, 
                             bool notify_user, bool log_event = true)
        {
        
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            m_sg3_background_services.ProtocolManager.AddEvent(client, is_error,
                                                            element_type, element_id,
                                                            event_type, sg3_error_code,
                                                            additional_object_info,additional_error_text,
                                                            notify_user,log_event);
        }

        /// <summary>
        /// The protocol manager fills evt_list through the ref parameter. The returned bool is its
        /// success flag for the start_date to end_date range.
        /// </summary>
        public bool GetProtocolEntries(DateTime start_date, DateTime end_date,ref List<IProtocolEvent> evt_list)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.ProtocolManager.GetProtocolEntries(start_date, end_date,ref evt_list);
        }

        /// <summary>
        /// The UDPServer forwarders start here. The list returned here is the one whose changes are
        /// reported through OnUDPDeviceListChanged.
        /// </summary>
        public IUDPNetworkDeviceList GetUDPDeviceList(ISG3GuiClient client)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.UDPServer.GetUDPDeviceList(client);
        }

        /// <summary>
        /// clear_list is passed to the UDP server together with the scan request. Results arrive
        /// later as list-change events, not as a return value.
        /// </summary>
        public void SendBroadCastScan(ISG3GuiClient client, bool clear_list)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            m_sg3_background_services.UDPServer.SendBroadCastScan(client, clear_list);
        }

        /// <summary>
        /// Sends the edited network settings of one UDP device through the UDP server. Nothing is
        /// returned, so the outcome shows only through later list or device events.
        /// </summary>
        public void SendEditedNetworkConfig(ISG3GuiClient client, IUDPNetworkDevice udp_dev)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            m_sg3_background_services.UDPServer.SendEditedNetworkConfig(client, udp_dev);
        }

        /// <summary>
        /// Unlike the other forwarders, StartAPI and StopAPI call the top-level singleton
        /// (StartSG3API / StopSG3API) rather than one of its sub-services, and they take no client.
        /// </summary>
        public void StartAPI()
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            m_sg3_background_services.StartSG3API();
        }

        public void StopAPI()
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            m_sg3_background_services.StopSG3API();
        }

        /// <summary>
        /// The UserManager forwarders start here. Each add, delete, update and disable call returns
        /// the manager's SG3UserErrorEnum without change.
        /// </summary>
        public bool GetUserAuthorizationEnabled(ISG3GuiClient client)
        {
           if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

           return m_sg3_background_services.UserManager.GetUserAuthorizationEnabled(client);
        }

        public SG3UserErrorEnum AddUser(ISG3GuiClient client, ISG3User user)
        {
           if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

           return m_sg3_background_services.UserManager.AddUser(client,user);
        }

        public SG3UserErrorEnum DeleteUser(ISG3GuiClient client, ISG3User user)
        {
           if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

           return m_sg3_background_services.UserManager.DeleteUser(client,user);
        }

        public SG3UserErrorEnum UpdateUser(ISG3GuiClient client, ISG3User user)
        {
           if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

           return m_sg3_background_services.UserManager.UpdateUser(client, user);
        }

        /// <summary>
        /// Returns the user manager's dictionary for this client.
        /// </summary>
        public ISG3UserDictionary GetUserList(ISG3GuiClient client)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.UserManager.GetUserList(client);
        }

        /// <summary>
        /// GetUserByName and GetUserById are two lookups. What either one returns for an unknown
        /// key is decided by the user manager.
        /// </summary>
        public ISG3User GetUserByName(ISG3GuiClient client, string name)
        {
           if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

           return m_sg3_background_services.UserManager.GetUserByName(client, name);
        }

        public ISG3User GetUserById(ISG3GuiClient client, Guid user_id)
        {
           if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

           return m_sg3_background_services.UserManager.GetUserById(client, user_id);
        }

        /// <summary>
        /// Forwards the disable request and returns the user manager's result code.
        /// </summary>
        public SG3UserErrorEnum DisableUserAuthentication(ISG3GuiClient client)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.UserManager.DisableUserAuthentication(client);
        }

        /// <summary>
        /// The IUserSpecificConfigFileStore members forward to the singleton's store, keyed by user
        /// and filename. They take no client argument.
        /// </summary>
        public bool ConfigFileExists(ISG3User user, String filename)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.UserSpecificConfigFileStore.ConfigFileExists(user,filename);
        }
    
        /// <summary>
        /// The content bytes are passed on without being checked. Success is reported only through
        /// the store's bool result.
        /// </summary>
        public bool WriteConfigFile(ISG3User user, String filename, byte[] content)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.UserSpecificConfigFileStore.WriteConfigFile(user, filename, content);
        }

        /// <summary>
        /// content is a ref parameter so that the bytes the store reads can reach the caller. The
        /// returned bool says whether the read succeeded.
        /// </summary>
        public bool ReadConfigFile(ISG3User user, String filename, ref byte[] content)
        {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.RemotingInternal))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
            }

            return m_sg3_background_services.UserSpecificConfigFileStore.ReadConfigFile(user, filename, ref content);
        }
    }
}
