using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Lorlelio.Communication.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.DeviceManager.Implementation
{
    /// <summary>
    /// The engine's device manager: identifies devices on a serial port, at a host and port or on
    /// a connection handed in (USB monitor), runs the device actions (values, configuration, clock,
    /// reset, memory, binary configuration, firmware) each in a thread of its own, one action per
    /// device at a time, polls the devices whose poll parameters ask for it (PollThread part), and
    /// raises the device status changes as the IDeviceStatusSender of devices and data store.
    /// A device is reached over USB when the USB monitor holds a connection for it, over the serial
    /// ports of the serial port configuration (loggers), else over TCP/IP.
    /// </summary>
    public partial class SG3DeviceManager : ISG3DeviceManager
    {
        private readonly ISG3BackgroundServices m_sg3_background_services;

        /// <summary>
        /// Guards the tables below.
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// Devices with an action running (SG3 device id), with the device object that works, so
        /// that an abort reaches it.
        /// </summary>
        private readonly Dictionary<Guid, IDevice> m_busy_devices = new Dictionary<Guid, IDevice>();

        /// <summary>
        /// Devices whose running action is to end early.
        /// </summary>
        private readonly HashSet<Guid> m_abort_requests = new HashSet<Guid>();

        /// <summary>
        /// Serial ports open right now; a port is used by one action or identification at a time.
        /// </summary>
        private readonly HashSet<string> m_busy_ports = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Where a device was last found while this engine runs: serial port name, or host and
        /// TCP port of an explicit identification (which may differ from what the device reports).
        /// </summary>
        private readonly Dictionary<Guid, string> m_device_serial_ports = new Dictionary<Guid, string>();
        private readonly Dictionary<Guid, KeyValuePair<string, ushort>> m_device_hosts = new Dictionary<Guid, KeyValuePair<string, ushort>>();

        public SG3DeviceManager(ISG3BackgroundServices sg3_background_services)
        {
            m_sg3_background_services = sg3_background_services;
        }

        public event DeviceStatusChangeDelegate DeviceStatusChangedEvent;

        #region engine parts

        private IDeviceSettings DeviceSettings
        {
            get { return m_sg3_background_services.BackgroundSettings.DeviceSettings; }
        }

        private ISerialPortConfig SerialPortConfig
        {
            get { return m_sg3_background_services.BackgroundSettings.SerialPortConfig; }
        }

        private ISG3DataSource DataSource
        {
            get { return m_sg3_background_services.DataSource; }
        }

        private IDeviceFactory DeviceFactory
        {
            get { return m_sg3_background_services.DeviceFactory; }
        }

        private ISG3ProtocolManager ProtocolManager
        {
            get { return m_sg3_background_services.ProtocolManager; }
        }

        private ISG3USBMonitor USBMonitor
        {
            get { return m_sg3_background_services.USBMonitor; }
        }

        private ISG3UDPServer UDPServer
        {
            get { return m_sg3_background_services.UDPServer; }
        }

        private uint CommTimeout
        {
            get { return DeviceSettings.LoggerNGTimeout; }
        }

        #endregion

        #region status sender

        public void InvokeDeviceStatusChange(object sender, ISG3GuiClient client, Guid device_id, IDeviceStatus status, bool auto_poll_active)
        {
            InvokeDeviceStatusChange(sender, client, device_id, Guid.Empty, status, auto_poll_active);
        }

        /// <summary>
        /// Raised on the calling thread; a failing listener is logged and the others still get
        /// the change.
        /// </summary>
        public void InvokeDeviceStatusChange(object sender, ISG3GuiClient client, Guid device_id1, Guid device_id2, IDeviceStatus status, bool auto_poll_active)
        {
            // A local copy, so a listener removed on another thread cannot make the delegate null
            // between the check and the call.
            DeviceStatusChangeDelegate handlers = DeviceStatusChangedEvent;
            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDeviceManager))
            {
                ErrorLog.WriteLog("{0}.{1}(): device {2}: {3}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name,
                                  device_id1, status == null ? "" : status.StatusEnum.ToString());
            }
            if (handlers == null)
            {
                return;
            }
            IDeviceStatusEventArgs ea = new DeviceStatusEventArgs(client, device_id1, device_id2, status, auto_poll_active);
            // Each listener is called on its own, so an exception in one does not skip the rest.
            foreach (DeviceStatusChangeDelegate handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(sender, ea);
                }
                catch (Exception ex)
                {
                    ErrorLog.WriteLog("{0}.{1}(): exception in listener {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
                }
            }
        }

        #endregion

        #region identification

        public bool IdentifyDevice(ISG3GuiClient client, string host, ushort port, bool manual_action, bool direct_ip_connection = false)
        {
            if (String.IsNullOrEmpty(host))
            {
                AddEvent(client, true, Guid.Empty, EventTypeEnum.DeviceErrorOpenConnection, SG3ErrorCodeEnum.ErrorNoIpOrHostName, "", "no host", manual_action);
                return false;
            }
            if (port == 0)
            {
                // Port 0 means the default device TCP port.
                port = DeviceSettings.DefaultDeviceTCPPort;
            }
            TcpIpConnection connection = new TcpIpConnection(host, port, CommTimeout);
            if (!connection.Open())
            {
                AddEvent(client, true, Guid.Empty, EventTypeEnum.DeviceErrorOpenConnection, SG3ErrorCodeEnum.ErrorSocketConnect,
                         String.Format("{0}:{1}", host, port), connection.LastErrorDetail, manual_action);
                return false;
            }
            try
            {
                IDevice device = Identify(client, connection, manual_action, direct_ip_connection);
                if (device == null)
                {
                    return false;
                }
                lock (m_lock)
                {
                    // Remembered only after a successful identification. OpenNetworkConnection
                    // tries it after the connect address.
                    m_device_hosts[device.SG3DeviceId] = new KeyValuePair<string, ushort>(host, port);
                }
                return true;
            }
            finally
            {
                // The connection opened here is closed in every case, also when Identify throws.
                connection.Close();
            }
        }

        /// <summary>
        /// The connection belongs to the caller (the USB monitor keeps it for the device) and is
        /// left open.
        /// </summary>
        public bool IdentifyDevice(ISG3GuiClient client, IConnection connection, bool manual_action, bool direct_ip_connection = false)
        {
            if (connection == null)
            {
                AddEvent(client, true, Guid.Empty, EventTypeEnum.DeviceErrorOpenConnection, SG3ErrorCodeEnum.ErrorNoConnectionObject, "", "no connection", manual_action);
                return false;
            }
            // An open connection is used as it is. A closed one is opened here but not closed,
            // because the connection stays the caller's.
            if (!connection.IsOpen() && !connection.Open())
            {
                AddEvent(client, true, Guid.Empty, EventTypeEnum.DeviceErrorOpenConnection, SG3ErrorCodeEnum.ErrorOpeningPort,
                         connection.DestinationAddress, connection.LastErrorDetail, manual_action);
                return false;
            }
            return Identify(client, connection, manual_action, direct_ip_connection) != null;
        }

        public bool IdentifySerialDevice(ISG3GuiClient client, SerialPortInfo port_info, bool manual_action)
        {
            return IdentifyOnSerialPort(client, port_info, manual_action) != null;
        }

        /// <summary>
        /// Identifies the device on the port, then fetches its values in the background.
        /// </summary>
        public bool GetSerialDeviceData(ISG3GuiClient client, SerialPortInfo port_info, bool manual_action)
        {
            IDevice device = IdentifyOnSerialPort(client, port_info, manual_action);
            if (device == null)
            {
                return false;
            }
            return GetData(client, device, manual_action);
        }

        private IDevice IdentifyOnSerialPort(ISG3GuiClient client, SerialPortInfo port_info, bool manual_action)
        {
            if (port_info == null || String.IsNullOrEmpty(port_info.PortName))
            {
                AddEvent(client, true, Guid.Empty, EventTypeEnum.DeviceErrorNoPort, SG3ErrorCodeEnum.ErrorInvalidPortName, "", "no port", manual_action);
                return null;
            }
            string port_name = port_info.PortName;
            // The port lock lets only one identification or action open a port; a busy port is
            // refused, not waited for.
            if (!LockPort(port_name))
            {
                AddEvent(client, true, Guid.Empty, EventTypeEnum.DeviceIsBusy, SG3ErrorCodeEnum.ErrorConnectionInUse, port_name, "port in use", manual_action);
                return null;
            }
            SerialConnection connection = new SerialConnection(port_name, CommTimeout);
            try
            {
                if (!connection.Open())
                {
                    AddEvent(client, true, Guid.Empty, EventTypeEnum.DeviceErrorOpenConnection, SG3ErrorCodeEnum.ErrorOpeningPort,
                             port_name, connection.LastErrorDetail, manual_action);
                    return null;
                }
                IDevice device = Identify(client, connection, manual_action, false);
                if (device != null)
                {
                    lock (m_lock)
                    {
                        m_device_serial_ports[device.SG3DeviceId] = port_name;
                    }
                }
                return device;
            }
            finally
            {
                // Closed before the port is released, so nobody else can take the port while it is
                // still open. Both run also when Identify throws.
                connection.Close();
                ReleasePort(port_name);
            }
        }

        /// <summary>
        /// Asks the factory for the device on the connection: a known device comes back as the
        /// data store holds it (its configuration read again when it changed), a new one is added
        /// to the data store.
        /// </summary>
        private IDevice Identify(ISG3GuiClient client, IConnection connection, bool manual_action, bool direct_ip_connection)
        {
            bool config_changed = false;
            bool is_new = false;
            bool config_change_raised = false;

            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDeviceManager))
            {
                ErrorLog.WriteLog("{0}.{1}(): {2} (direct ip connection {3})", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name,
                                  connection.DestinationAddress, direct_ip_connection);
            }
            IDevice device = DeviceFactory.GetConnectedDevice(client, connection, ref config_changed, ref is_new, ref config_change_raised);
            if (device == null)
            {
                AddEvent(client, true, Guid.Empty, EventTypeEnum.DeviceErrorIdentifyDevice, SG3ErrorCodeEnum.ErrorDeviceCommError,
                         connection.DestinationAddress, "device not identified", manual_action);
                return null;
            }
            // Records on the connection which device it reaches.
            connection.LastDevice = device.SG3DeviceId;
            if (is_new)
            {
                AddEvent(client, false, device.SG3DeviceId, EventTypeEnum.DeviceAdded, SG3ErrorCodeEnum.NoError, device.DeviceDisplayName, connection.DestinationAddress, manual_action);
            }
            else if (config_changed)
            {
                AddEvent(client, false, device.SG3DeviceId, EventTypeEnum.DeviceConfigExternalChange, SG3ErrorCodeEnum.NoError, device.DeviceDisplayName, "", manual_action);
            }
            ErrorLog.WriteLog("{0}.{1}(): {2} on {3}{4}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name,
                              device, connection.DestinationAddress, is_new ? " (new)" : "");
            // A device in the middle of an action keeps its status; only an idle one is set idle
            // with its next poll time.
            if (!GetDeviceIsBusy(client, device))
            {
                device.SetStatus(client, this, DeviceStatusEnum.StatusIdle, GetNextPollTime(device.SG3DeviceId));
            }
            return device;
        }

        #endregion

        #region device actions

        public bool GetData(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            // the poll parameters come with the caller's device (the manual ones are kept nowhere else)
            IDeviceConfigData poll_params = dev == null ? null : dev.ConfigData;
            return StartDeviceAction(client, dev, manual_action, false, false, "GetData",
                                     (device, connection) => DoGetData(client, device, connection, poll_params, manual_action));
        }

        public bool ReadConfig(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            return StartDeviceAction(client, dev, manual_action, false, false, "ReadConfig",
                                     (device, connection) => DoReadConfig(client, device, connection, manual_action));
        }

        /// <summary>
        /// Writes the edits the caller's device carries (EditedValues) and stores the device.
        /// </summary>
        public bool WriteConfigChanges(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            // use_callers_device is true because the edits live only in the caller's object.
            return StartDeviceAction(client, dev, manual_action, true, false, "WriteConfigChanges", (device, connection) =>
            {
                IL2PDeviceConfigData l2p_config = device.ConfigData as IL2PDeviceConfigData;
                bool license_changed = l2p_config != null && l2p_config.LicenseKeyChanged;
                device.SetStatus(client, this, DeviceStatusEnum.StatusWritingConfig);
                bool ok = device.WriteDeviceConfig(client, connection);
                ReportResult(client, device, ok, EventTypeEnum.DeviceConfigWritten, EventTypeEnum.DeviceConfigWriteError, manual_action);
                if (license_changed)
                {
                    ReportResult(client, device, ok, EventTypeEnum.DeviceLicenseChangedOk, EventTypeEnum.DeviceLicenseChangedError, manual_action);
                }
                // The device is stored only after a successful write; a failing store also fails
                // the action.
                return ok && DataSource.SetDevice(client, device, true);
            });
        }

        public bool SyncClock(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            return StartDeviceAction(client, dev, manual_action, false, false, "SyncClock",
                                     (device, connection) => DoSyncClock(client, device, connection, manual_action));
        }

        public bool Reset(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            return StartDeviceAction(client, dev, manual_action, false, false, "Reset", (device, connection) =>
            {
                device.SetStatus(client, this, DeviceStatusEnum.StatusReset);
                bool ok = device.Reset(client, connection);
                ReportResult(client, device, ok, EventTypeEnum.DeviceReset, EventTypeEnum.DeviceResetError, manual_action);
                return ok;
            });
        }

        public bool ClearMemory(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            return StartDeviceAction(client, dev, manual_action, false, false, "ClearMemory", (device, connection) =>
            {
                device.SetStatus(client, this, DeviceStatusEnum.StatusClearMemory);
                bool ok = device.ClearDataStore(client, DataSource, connection);
                ReportResult(client, device, ok, EventTypeEnum.DeviceMemCleared, EventTypeEnum.DeviceMemClearError, manual_action);
                return ok;
            });
        }

        /// <summary>
        /// Reads the device's binary configuration and writes it to config_file.FileName.
        /// </summary>
        public bool ReadBinaryDeviceConfig(ISG3GuiClient client, IDevice dev, IBinaryDeviceConfigFile config_file)
        {
            // Binary configuration and firmware actions always count as manual.
            return StartDeviceAction(client, dev, true, false, false, "ReadBinaryDeviceConfig", (device, connection) =>
            {
                bool ok = device.ReadBinaryConfig(client, this, connection, config_file);
                if (ok)
                {
                    device.SetStatus(client, this, DeviceStatusEnum.StatusWritingConfigFile);
                    ok = config_file.WriteToDisk(config_file.FileName);
                    if (ok)
                    {
                        device.SetStatus(client, this, DeviceStatusEnum.StatusConfigFileWritten);
                    }
                }
                ReportResult(client, device, ok, EventTypeEnum.DeviceConfigRead, EventTypeEnum.DeviceReadConfigError, true);
                return ok;
            });
        }

        /// <summary>
        /// Writes config_file's binary configuration to the device, then identifies the device again
        /// so that the data store holds the configuration now active.
        /// </summary>
        public bool WriteBinaryDeviceConfig(ISG3GuiClient client, IDevice dev, IBinaryDeviceConfigFile config_file)
        {
            return StartDeviceAction(client, dev, true, false, false, "WriteBinaryDeviceConfig", (device, connection) =>
            {
                bool ok = device.WriteBinaryConfig(client, this, connection, config_file);
                ReportResult(client, device, ok, EventTypeEnum.DeviceConfigWritten, EventTypeEnum.DeviceConfigWriteError, true);
                // Identify runs on the same connection; if it fails, the action fails although the
                // write worked.
                return ok && Identify(client, connection, true, false) != null;
            });
        }

        public bool UpdateDeviceFirmware(ISG3GuiClient client, IDevice dev, IFirmwareUpdateFile firmware_file)
        {
            return StartDeviceAction(client, dev, true, false, false, "UpdateDeviceFirmware",
                                     (device, connection) => DoUpdateFirmware(client, device, connection, firmware_file));
        }

        /// <summary>
        /// Runs at once and returns when done. A device the data store knows is reached as for
        /// the other actions; an unknown one (device specific id 0: the blank device the USB
        /// monitor reported) through the USB monitor's connection for that id.
        /// </summary>
        public bool InstallDeviceFirmware(ISG3GuiClient client, ulong device_specific_id, IFirmwareUpdateFile firmware_file)
        {
            IDevice known_device = null;
            // Id 0 skips the search and goes straight to the USB monitor.
            if (device_specific_id != 0)
            {
                foreach (IDevice d in DataSource.GetAllDevices(client))
                {
                    if (d.ConfigData.DeviceSpecificId == device_specific_id)
                    {
                        known_device = d;
                        break;
                    }
                }
            }
            if (known_device != null)
            {
                // Runs on the calling thread; RunDeviceAction frees the device in its finally.
                if (!LockDevice(client, known_device, true, false))
                {
                    return false;
                }
                return RunDeviceAction(client, known_device, true, "InstallDeviceFirmware",
                                       (device, connection) => DoUpdateFirmware(client, device, connection, firmware_file));
            }

            IConnection usb_connection = USBMonitor == null ? null : USBMonitor.GetConnectionForDevice(device_specific_id);
            if (usb_connection == null)
            {
                AddEvent(client, true, Guid.Empty, EventTypeEnum.DeviceErrorOpenConnection, SG3ErrorCodeEnum.ErrorNoConnectionObject,
                         device_specific_id.ToString(), "device not connected", true);
                return false;
            }
            // The blank device is not entered in m_busy_devices, so GetDeviceIsBusy and AbortPoll
            // do not see it. The USB connection stays with the monitor and is not closed here.
            IDevice blank_device = NewUSBDevice(usb_connection);
            if (blank_device == null)
            {
                AddEvent(client, true, Guid.Empty, EventTypeEnum.DeviceErrorWrongDevice, SG3ErrorCodeEnum.ErrorWrongDevice,
                         usb_connection.DestinationAddress, "unknown usb product id", true);
                return false;
            }
            // Gives the blank device the id the USB monitor knows it by.
            blank_device.ConfigData.DeviceSpecificId = device_specific_id;
            try
            {
                return DoUpdateFirmware(client, blank_device, usb_connection, firmware_file);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// The running action of the device is told to stop; it ends at its next frame.
        /// </summary>
        public void AbortPoll(ISG3GuiClient client, IDevice device)
        {
            if (device == null)
            {
                return;
            }
            IDevice working_device;
            lock (m_lock)
            {
                // Without a running action there is nothing to abort. The flag is set under the
                // lock; AbortDeviceAction is called outside it.
                if (!m_busy_devices.TryGetValue(device.SG3DeviceId, out working_device))
                {
                    return;
                }
                m_abort_requests.Add(device.SG3DeviceId);
            }
            ErrorLog.WriteLog("{0}.{1}(): {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, working_device);
            working_device.AbortDeviceAction();
            working_device.SetStatus(client, this, DeviceStatusEnum.StatusAbortingAction);
        }

        public bool GetDeviceIsBusy(ISG3GuiClient client, IDevice device)
        {
            if (device == null)
            {
                return false;
            }
            lock (m_lock)
            {
                return m_busy_devices.ContainsKey(device.SG3DeviceId);
            }
        }

        /// <summary>
        /// True when the device is idle here and a connection to it can be opened now.
        /// </summary>
        public bool GetCanConnectToDevice(ISG3GuiClient client, IDevice device)
        {
            // quiet_if_busy is true, so a busy device gives false without an event. The device
            // stays locked during the test, so no action starts meanwhile.
            if (device == null || !LockDevice(client, device, false, true))
            {
                return false;
            }
            try
            {
                bool own_connection;
                string serial_port;
                IConnection connection = OpenConnection(client, device, out own_connection, out serial_port);
                if (connection == null)
                {
                    return false;
                }
                // Only a connection opened here is closed; the USB monitor's stays open.
                if (own_connection)
                {
                    connection.Close();
                }
                if (serial_port != null)
                {
                    ReleasePort(serial_port);
                }
                return true;
            }
            finally
            {
                // Freed in finally, so a failed open or an exception also frees the device.
                ReleaseDevice(device.SG3DeviceId);
            }
        }

        #endregion

        #region action bodies

        /// <summary>
        /// Values of a device: identified first (a changed configuration is read again), its clock
        /// set when an automatic poll finds it due, then the stored values since the last value
        /// held (or since the manual start time) or the current values, once or - manual online
        /// poll - every interval for the poll duration.
        /// </summary>
        private bool DoGetData(ISG3GuiClient client, IDevice dev, IConnection connection, IDeviceConfigData poll_params, bool manual_action)
        {
            bool config_changed = false;
            bool is_new = false;
            bool config_change_raised = false;
            IDevice device = DeviceFactory.GetConnectedDevice(client, connection, ref config_changed, ref is_new, ref config_change_raised);
            // The connection may now reach another device, for example on a port or address used
            // again. Values of a wrong device are not stored.
            if (device == null || device.SG3DeviceId != dev.SG3DeviceId)
            {
                AddEvent(client, true, dev.SG3DeviceId, EventTypeEnum.DeviceErrorWrongDevice, SG3ErrorCodeEnum.ErrorWrongDevice,
                         dev.DeviceDisplayName, connection.DestinationAddress, manual_action);
                return false;
            }
            if (config_changed)
            {
                AddEvent(client, false, device.SG3DeviceId, EventTypeEnum.DeviceConfigExternalChange, SG3ErrorCodeEnum.NoError, device.DeviceDisplayName, "", manual_action);
            }
            // The freshly identified object becomes the working device, so AbortPoll reaches the
            // object that talks to the device.
            SetWorkingDevice(device);
            if (poll_params == null)
            {
                // Automatic polls pass null and take the device's own configuration.
                poll_params = device.ConfigData;
            }

            // The clock is set only by automatic polls. A clock never synced (LastClockSync at
            // DateTimeOffset.MinValue) counts as due.
            if (!manual_action && poll_params.SyncClock && device.CanSetClock &&
                (device.ConfigData.LastClockSync == DateTimeOffset.MinValue || device.ConfigData.NextClockSync <= DateTimeOffset.Now))
            {
                DoSyncClock(client, device, connection, false);
            }

            // When stored values are read, the action returns without reading current values.
            bool read_store = device.CanStoreValues && (manual_action ? poll_params.ManualPollReadStore : poll_params.AutoPollReadStore);
            if (read_store)
            {
                DateTime start_date = DateTime.MinValue;
                if (manual_action && poll_params.ManualPollStartDateTimeSpecified)
                {
                    start_date = poll_params.ManualPollStartDateTime;
                }
                else
                {
                    DateTime last_value_time = DateTime.MinValue;
                    if (DataSource.GetLastValueDateTimeForDevice(device, ref last_value_time))
                    {
                        // One second after the last value held, so that value is not read again;
                        // 10:15:00 gives 10:15:01. With no values held, the start stays
                        // DateTime.MinValue.
                        start_date = last_value_time.AddSeconds(1);
                    }
                }
                device.SetStatus(client, this, DeviceStatusEnum.StatusReadingData);
                bool ok = device.GetStoredData(client, this, DataSource, ProtocolManager, connection, start_date);
                ReportResult(client, device, ok, EventTypeEnum.DeviceStoredMeasureDataRead, EventTypeEnum.DeviceReadStoredDataError, manual_action);
                return ok;
            }

            if (!manual_action || !poll_params.ManualPollReadOnlineMultiple)
            {
                return ReadCurrentValues(client, device, connection, manual_action);
            }
            // The end is fixed before the first read, and it is checked only after a full interval
            // wait, so at least one read always happens. For example, duration 60 s and interval
            // 10 s give reads at about 0, 10, … 50 s, plus the time the reads take.
            DateTime end_time = DateTime.Now.AddSeconds((int)poll_params.ManualOnlinePollDuration);
            // The interval is at least 1 s. Waiting in 100 ms steps lets an abort end the wait
            // within about 100 ms, and an aborted wait counts as success.
            int interval_ms = Math.Max(1, (int)poll_params.ManualOnlinePollInterval) * 1000;
            while (true)
            {
                if (!ReadCurrentValues(client, device, connection, manual_action))
                {
                    return false;
                }
                for (int waited = 0; waited < interval_ms; waited += 100)
                {
                    if (AbortRequested(device.SG3DeviceId))
                    {
                        return true;
                    }
                    Thread.Sleep(100);
                }
                if (DateTime.Now >= end_time)
                {
                    return true;
                }
                device.SetStatus(client, this, DeviceStatusEnum.StatusWaiting);
            }
        }

        private bool ReadCurrentValues(ISG3GuiClient client, IDevice device, IConnection connection, bool manual_action)
        {
            device.SetStatus(client, this, DeviceStatusEnum.StatusReadingData);
            // Values are saved only when the read succeeded.
            bool ok = device.GetCurrentData(client, connection, DateTime.Now) && DataSource.SaveSensorValues(client, device);
            ReportResult(client, device, ok, EventTypeEnum.DeviceOnlineMeasureDataRead, EventTypeEnum.DeviceReadOnlineDataError, manual_action);
            return ok;
        }

        /// <summary>
        /// The configuration is read into a new object of the device's class and handed to the
        /// data store, which merges it with the stored device.
        /// </summary>
        private bool DoReadConfig(ISG3GuiClient client, IDevice dev, IConnection connection, bool manual_action)
        {
            // Every device class needs a constructor taking IDeviceSettings; without one,
            // CreateInstance throws and RunDeviceAction reports the exception. The ids are copied
            // so the data store matches the new object with the stored device.
            IDevice device = (IDevice)Activator.CreateInstance(dev.GetType(), DeviceSettings);
            device.SG3DeviceId = dev.SG3DeviceId;
            device.SG3DeviceNr = dev.SG3DeviceNr;
            device.ConfigData.DeviceSpecificId = dev.ConfigData.DeviceSpecificId;
            SetWorkingDevice(device);
            if (!device.ReadDeviceConfig(client, this, DataSource, ProtocolManager, connection))
            {
                return false;
            }
            bool config_changed = false;
            bool is_new = false;
            bool config_change_raised = false;
            // device may be replaced by ref; a null result makes the action fail.
            DataSource.GetConfiguredDevice(client, ref device, ref config_changed, ref is_new, ref config_change_raised);
            if (device != null && config_changed)
            {
                AddEvent(client, false, device.SG3DeviceId, EventTypeEnum.DeviceConfigExternalChange, SG3ErrorCodeEnum.NoError, device.DeviceDisplayName, "", manual_action);
            }
            return device != null;
        }

        private bool DoSyncClock(ISG3GuiClient client, IDevice device, IConnection connection, bool manual_action)
        {
            device.SetStatus(client, this, DeviceStatusEnum.StatusSettingClock);
            bool ok = device.SyncClock(client, connection);
            if (ok)
            {
                // Only a successful sync is stored; DoGetData's due check reads LastClockSync.
                DataSource.UpdateDeviceLastClockSync(client, device);
            }
            ReportResult(client, device, ok, EventTypeEnum.DeviceClockSynced, EventTypeEnum.DeviceClockSyncError, manual_action);
            return ok;
        }

        private bool DoUpdateFirmware(ISG3GuiClient client, IDevice device, IConnection connection, IFirmwareUpdateFile firmware_file)
        {
            if (firmware_file == null)
            {
                AddEvent(client, true, device.SG3DeviceId, EventTypeEnum.DeviceFirmwareUpdateError, SG3ErrorCodeEnum.ErrorFileDoesNotExist,
                         device.DeviceDisplayName, "no firmware file", true);
                return false;
            }
            bool ok = device.UpdateFirmware(client, DataSource, this, connection, firmware_file);
            ReportResult(client, device, ok, EventTypeEnum.DeviceFirmwareUpdated, EventTypeEnum.DeviceFirmwareUpdateError, true);
            // A device without an SG3 id is not stored.
            if (ok && device.SG3DeviceId != Guid.Empty)
            {
                // the new software version
                DataSource.SetDevice(client, device, true);
            }
            return ok;
        }

        #endregion

        #region action frame

        /// <summary>
        /// Marks the device busy and runs work in a thread of its own; false when the device is
        /// busy already. The data store's device object works unless use_callers_device (the
        /// caller's copy carries edits).
        /// </summary>
        private bool StartDeviceAction(ISG3GuiClient client, IDevice dev, bool manual_action, bool use_callers_device, bool quiet_if_busy,
                                       string action_name, Func<IDevice, IConnection, bool> work)
        {
            if (dev == null)
            {
                ErrorLog.WriteLog("{0}.{1}(): {2} without device !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, action_name);
                return false;
            }
            IDevice device = dev;
            if (!use_callers_device)
            {
                // Falls back to the caller's object when the data store does not hold the device.
                device = DataSource.GetDeviceBySG3Id(client, dev.SG3DeviceId) ?? dev;
            }
            // Marked busy before the thread starts, so two calls for one device cannot both start.
            // From here on, RunDeviceAction owns the release.
            if (!LockDevice(client, device, manual_action, quiet_if_busy))
            {
                return false;
            }
            try
            {
                Thread thread = new Thread(() => RunDeviceAction(client, device, manual_action, action_name, work));
                thread.Name = "DeviceManager." + action_name;
                thread.IsBackground = true;
                thread.Start();
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
                // The thread never ran, so RunDeviceAction's finally will not free the device; it
                // is freed here.
                ReleaseDevice(device.SG3DeviceId);
                return false;
            }
        }

        /// <summary>
        /// Runs work on a device marked busy: opens its connection, runs, closes what it opened,
        /// frees the device and sets its final status (idle with the next automatic poll, or the
        /// error).
        /// </summary>
        private bool RunDeviceAction(ISG3GuiClient client, IDevice device, bool manual_action, string action_name, Func<IDevice, IConnection, bool> work)
        {
            Guid device_id = device.SG3DeviceId;
            IConnection connection = null;
            bool own_connection = false;
            string serial_port = null;
            bool ok = false;
            // Only a missing connection changes this default.
            DeviceStatusEnum error_status = DeviceStatusEnum.StatusDeviceError;

            ErrorLog.WriteLog("{0}.{1}(): {2} {3}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, action_name, device);
            try
            {
                device.SetStatus(client, this, DeviceStatusEnum.StatusConnecting);
                connection = OpenConnection(client, device, out own_connection, out serial_port);
                if (connection == null)
                {
                    error_status = DeviceStatusEnum.StatusConnectError;
                    AddEvent(client, true, device_id, EventTypeEnum.DeviceErrorOpenConnection, SG3ErrorCodeEnum.ErrorGenericCommError,
                             device.DeviceDisplayName, "no connection to the device", manual_action);
                    return false;
                }
                connection.LastDevice = device_id;
                device.SetStatus(client, this, DeviceStatusEnum.StatusConnected);
                ok = work(device, connection);
                return ok;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): {2} exception {3}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, action_name, ex.ToString());
                AddEvent(client, true, device_id, EventTypeEnum.Exception, SG3ErrorCodeEnum.Unknown, device.DeviceDisplayName, ex.Message, manual_action);
                return false;
            }
            finally
            {
                if (connection != null && own_connection)
                {
                    connection.Close();
                }
                if (serial_port != null)
                {
                    ReleasePort(serial_port);
                }
                // The working device is read back because DoGetData and DoReadConfig may have
                // replaced the object through SetWorkingDevice. The final status goes to the
                // object that did the work.
                IDevice working_device;
                lock (m_lock)
                {
                    m_busy_devices.TryGetValue(device_id, out working_device);
                }
                working_device = working_device ?? device;
                // the final status is raised while the device still counts as busy
                if (ok)
                {
                    working_device.SetStatus(client, this, DeviceStatusEnum.StatusIdle, GetNextPollTime(device_id));
                }
                else
                {
                    working_device.SetStatus(client, this, error_status);
                }
                // Only after this can a new action start for the device.
                ReleaseDevice(device_id);
                ErrorLog.WriteLog("{0}.{1}(): {2} {3} done: {4}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name,
                                  action_name, working_device, ok ? "ok" : working_device.LastErrorDetail);
            }
        }

        private bool LockDevice(ISG3GuiClient client, IDevice device, bool manual_action, bool quiet_if_busy)
        {
            lock (m_lock)
            {
                if (!m_busy_devices.ContainsKey(device.SG3DeviceId))
                {
                    m_busy_devices.Add(device.SG3DeviceId, device);
                    // Clears an abort left over from an earlier action, so the new action is not
                    // aborted at once.
                    m_abort_requests.Remove(device.SG3DeviceId);
                    return true;
                }
            }
            if (!quiet_if_busy)
            {
                ErrorLog.WriteLog("{0}.{1}(): {2} is busy", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, device);
                AddEvent(client, true, device.SG3DeviceId, EventTypeEnum.DeviceIsBusy, SG3ErrorCodeEnum.ErrorDeviceIsBusy, device.DeviceDisplayName, "", manual_action);
            }
            return false;
        }

        private void ReleaseDevice(Guid device_id)
        {
            lock (m_lock)
            {
                m_busy_devices.Remove(device_id);
                m_abort_requests.Remove(device_id);
            }
        }

        private void SetWorkingDevice(IDevice device)
        {
            lock (m_lock)
            {
                if (m_busy_devices.ContainsKey(device.SG3DeviceId))
                {
                    // Replaces the object only while the device is busy; after ReleaseDevice
                    // nothing is added back.
                    m_busy_devices[device.SG3DeviceId] = device;
                }
            }
        }

        private bool AbortRequested(Guid device_id)
        {
            lock (m_lock)
            {
                return m_abort_requests.Contains(device_id);
            }
        }

        private bool LockPort(string port_name)
        {
            lock (m_lock)
            {
                // HashSet.Add returns false for a port already in the set, so the lock never
                // waits. The comparer ignores case, so COM3 and com3 are one port.
                return m_busy_ports.Add(port_name);
            }
        }

        private void ReleasePort(string port_name)
        {
            lock (m_lock)
            {
                m_busy_ports.Remove(port_name);
            }
        }

        private void ReportResult(ISG3GuiClient client, IDevice device, bool ok, EventTypeEnum ok_event, EventTypeEnum error_event, bool manual_action)
        {
            // Error code and detail come from the device's last error, and only on failure.
            AddEvent(client, !ok, device.SG3DeviceId, ok ? ok_event : error_event,
                     ok ? SG3ErrorCodeEnum.NoError : device.LastSG3ErrorCode, device.DeviceDisplayName, ok ? "" : device.LastErrorDetail, manual_action);
        }

        /// <summary>
        /// The user is told of the results of manual actions; what automatic polls bring about
        /// is written to the protocol only when it failed.
        /// </summary>
        private void AddEvent(ISG3GuiClient client, bool is_error, Guid device_id, EventTypeEnum event_type, SG3ErrorCodeEnum error_code,
                              string object_info, string error_text, bool manual_action)
        {
            // Without a protocol manager, events are dropped.
            if (ProtocolManager == null)
            {
                return;
            }
            try
            {
                // Shown to the user for errors and for manual actions; successes of automatic
                // polls are only recorded.
                ProtocolManager.AddEvent(client, is_error, ElementTypeEnum.Device, device_id, event_type, error_code,
                                         object_info ?? "", error_text ?? "", manual_action, is_error || manual_action);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
        }

        #endregion

        #region connections

        /// <summary>
        /// The USB monitor's connection when it holds one for the device, else a serial port of
        /// the serial port configuration where the device answers (loggers), else TCP/IP (see
        /// OpenNetworkConnection). own_connection tells whether the caller must close it;
        /// serial_port is the port locked for it.
        /// </summary>
        private IConnection OpenConnection(ISG3GuiClient client, IDevice device, out bool own_connection, out string serial_port)
        {
            own_connection = true;
            serial_port = null;
            // USB comes first; own_connection is false so callers leave that connection open.
            if (device.SupportsUSBConnection && USBMonitor != null)
            {
                IConnection usb_connection = USBMonitor.GetConnectionForDevice(device.ConfigData.DeviceSpecificId);
                if (usb_connection != null)
                {
                    own_connection = false;
                    return usb_connection;
                }
            }
            if (device.SupportsSerialConnection)
            {
                // Serial devices never fall back to TCP/IP; null when no port answers.
                return OpenSerialConnection(device, out serial_port);
            }
            return OpenNetworkConnection(client, device);
        }

        /// <summary>
        /// Tries the port the device was last found on, then the other configured ports, and
        /// keeps the first where the device's id answers.
        /// </summary>
        private IConnection OpenSerialConnection(IDevice device, out string serial_port)
        {
            serial_port = null;
            List<string> port_names = new List<string>();
            string last_port;
            lock (m_lock)
            {
                if (m_device_serial_ports.TryGetValue(device.SG3DeviceId, out last_port))
                {
                    // The last port comes first, so a device that stays put usually costs one
                    // open.
                    port_names.Add(last_port);
                }
            }
            if (SerialPortConfig != null)
            {
                foreach (SerialPortInfo port_info in SerialPortConfig.ConfiguredSerialPorts)
                {
                    if (!port_names.Contains(port_info.PortName))
                    {
                        port_names.Add(port_info.PortName);
                    }
                }
            }
            foreach (string port_name in port_names)
            {
                // A port in use elsewhere is skipped, not waited for.
                if (!LockPort(port_name))
                {
                    continue;
                }
                SerialConnection connection = new SerialConnection(port_name, CommTimeout);
                ulong device_specific_id = 0;
                ushort device_type = 0;
                // The id is asked through a LoggerDevice whatever the device's class; a failed
                // Open skips the query. On success the connection stays open and the port stays
                // locked, and the caller releases it through serial_port.
                if (connection.Open() &&
                    new LoggerDevice(DeviceSettings).GetDeviceId(connection, ref device_specific_id, ref device_type) &&
                    device_specific_id == device.ConfigData.DeviceSpecificId)
                {
                    lock (m_lock)
                    {
                        m_device_serial_ports[device.SG3DeviceId] = port_name;
                    }
                    serial_port = port_name;
                    return connection;
                }
                // Closed and released on every failure before the next port is tried.
                connection.Close();
                ReleasePort(port_name);
            }
            ErrorLog.WriteLog("{0}.{1}(): {2} found on none of {3} ports", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, device, port_names.Count);
            return null;
        }

        /// <summary>
        /// Addresses tried in turn, each kept only when the device's id answers there: the
        /// connect address the user set, the host of an explicit identification, the device's
        /// fixed IP address, and at last the address the UDP server finds for its MAC.
        /// </summary>
        private IConnection OpenNetworkConnection(ISG3GuiClient client, IDevice device)
        {
            IL2PDeviceConfigData l2p_config = device.ConfigData as IL2PDeviceConfigData;
            List<KeyValuePair<string, ushort>> addresses = new List<KeyValuePair<string, ushort>>();
            // Port 0 in the device configuration means the default TCP port. A stored
            // identification host keeps its own port.
            ushort tcp_port = DeviceSettings.DefaultDeviceTCPPort;
            if (l2p_config != null)
            {
                if (l2p_config.DeviceTCPPort != 0)
                {
                    tcp_port = l2p_config.DeviceTCPPort;
                }
                if (l2p_config.UseConnectAddress && !String.IsNullOrEmpty(l2p_config.ConnectAddress))
                {
                    addresses.Add(new KeyValuePair<string, ushort>(l2p_config.ConnectAddress, tcp_port));
                }
            }
            KeyValuePair<string, ushort> host;
            lock (m_lock)
            {
                if (m_device_hosts.TryGetValue(device.SG3DeviceId, out host))
                {
                    addresses.Add(host);
                }
            }
            // The fixed address is used only without DHCP and when it is set to something other
            // than IPAddress.Any.
            if (l2p_config != null && !l2p_config.DHCPActive && l2p_config.IpAddress != null &&
                !l2p_config.IpAddress.Equals(System.Net.IPAddress.Any))
            {
                addresses.Add(new KeyValuePair<string, ushort>(l2p_config.IpAddress.ToString(), tcp_port));
            }
            foreach (KeyValuePair<string, ushort> address in addresses)
            {
                IConnection connection = OpenTcpConnection(device, address.Key, address.Value);
                if (connection != null)
                {
                    return connection;
                }
            }
            // The UDP lookup comes last, only when no other address answered and a MAC is known (0
            // means none).
            if (l2p_config != null && l2p_config.MacAddr != 0 && UDPServer != null)
            {
                string udp_address = UDPServer.GetAddressForDevice(client, l2p_config.MacAddr);
                if (!String.IsNullOrEmpty(udp_address))
                {
                    return OpenTcpConnection(device, udp_address, tcp_port);
                }
            }
            ErrorLog.WriteLog("{0}.{1}(): no address answers for {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, device);
            return null;
        }

        private IConnection OpenTcpConnection(IDevice device, string host, ushort port)
        {
            TcpIpConnection connection = new TcpIpConnection(host, port, CommTimeout);
            if (!connection.Open())
            {
                return null;
            }
            ulong device_specific_id = 0;
            ushort config_crc = 0;
            // Keeps the connection only when the device answering is this one; any other device at
            // the address is closed.
            if (L2PDevice.GetDeviceId(null, null, connection, ref device_specific_id, ref config_crc) &&
                device_specific_id == device.ConfigData.DeviceSpecificId)
            {
                return connection;
            }
            ErrorLog.WriteLog("{0}.{1}(): {2}:{3} is not {4}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, host, port, device);
            connection.Close();
            return null;
        }

        /// <summary>
        /// A device object of the class the USB product id names (as DeviceFactory chooses it).
        /// </summary>
        private IDevice NewUSBDevice(IConnection connection)
        {
            USBConnection usb_connection = connection as USBConnection;
            if (usb_connection == null)
            {
                return null;
            }
            // An unknown product id gives null, which InstallDeviceFirmware reports as a wrong
            // device.
            switch (new USBVidPidInfo(DeviceSettings.AllowTallafenDevices).GetDeviceClass(usb_connection.USBProductID))
            {
                case DeviceTypeEnum.LoggerNGDevice:
                    return new LoggerNGDevice(DeviceSettings);
                case DeviceTypeEnum.HandheldNGDevice:
                    return new HandheldNGDevice(DeviceSettings);
                case DeviceTypeEnum.HandheldNGDeviceXc:
                    return new HandheldNGDeviceXC2X(DeviceSettings);
                case DeviceTypeEnum.HandheldNGDeviceXp:
                    return new HandheldNGDevice_XP100(DeviceSettings);
                default:
                    return null;
            }
        }

        #endregion
    }
}
