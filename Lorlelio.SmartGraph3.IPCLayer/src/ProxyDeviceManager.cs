/*
 * Proxies device-manager calls from a client to the background service over IPC, adding one
 * reconnect-and-retry around each call. Every operation forwards its arguments unchanged to the
 * shared service reference and hands back the service's result. When that first call throws, the
 * shared connection is asked to reconnect; only if it reports success is the same call made once
 * more. Every failure that is not recovered is logged and rethrown as SG3ServiceException named
 * after the calling method. Background events go the other way: the event method filters for
 * device-status events and re-raises them to local subscribers.
 */
using System;
using System.Reflection;
using Lorlelio.Tools.Logging;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;

using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;

namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{
    /// <summary>
    /// Serves both the device-manager contract seen by callers and the IPC-side contract, so one
    /// instance forwards outgoing calls and republishes incoming status events.
    /// </summary>
    internal class ProxyDeviceManager : IDeviceManager, IIPCDeviceManager
    {
        /// <summary>
        /// Target of every forwarded call, first attempt and retry alike; being readonly, it is
        /// never swapped here, so a retry after ReConnect goes through this same reference.
        /// </summary>
        private readonly IIPCBackgroundServices m_service;
        /// <summary>
        /// Used only for ReConnect; its boolean result alone decides whether a failed call is
        /// retried.
        /// </summary>
        private readonly IClientConnection m_connection;
        /// <summary>
        /// Neither argument is checked for null, so a null one fails only when it is first used
        /// inside a call.
        /// </summary>
        public ProxyDeviceManager(IIPCBackgroundServices services, IClientConnection connection)
        {
            m_connection = connection;
            m_service = services;
        }

        #region IDeviceManager interface
        /// <summary>
        /// Raised only from InvokeDeviceStatusChange below, with this proxy as the sender.
        /// </summary>
        public event DeviceStatusChangeDelegate DeviceStatusChangedEvent;

        /// <summary>
        /// Events of any other type are ignored without logging.
        /// </summary>
        public void InvokeDeviceStatusChange(ISG3BackgroundEvent evt)
        {
            if (evt.EventType != SG3BackgroundEventTypeEnum.DeviceStatusChange) { return; }
            // With no subscribers the event is dropped before its arguments are inspected, so
            // arguments of the wrong type go unlogged in that case.
            if (DeviceStatusChangedEvent != null)
            {
                // The as cast yields null both when EventArguments is null and when it is some
                // other type, and both cases lead to the error log below.
                IDeviceStatusEventArgs dsc_args = evt.EventArguments as IDeviceStatusEventArgs;
                if (dsc_args != null)
                {
                    // The check keeps the reflection calls and string building off the normal path
                    // when low-level debugging is off.
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.Low))
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): forwarding event");
                    }
                    // Handlers run synchronously on the caller's thread, and an exception thrown
                    // by a handler is not caught here.
                    DeviceStatusChangedEvent(this, dsc_args);
                }
                else
                {
                    // The event is not raised in this case; only this log line records it.
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): no event arguments !?");
                }
            }
        }

        /// <summary>
        /// Same shape as every operation below: try the service once; on any exception ask the
        /// connection to reconnect; if it reports success, call once more and leave on success.
        /// Otherwise log and throw SG3ServiceException carrying the method name and the first
        /// exception. Trace: first call throws, ReConnect returns true, second call succeeds, so
        /// the caller sees no error; had ReConnect returned false, the caller would get the wrapped
        /// first exception.
        /// </summary>
        public void AbortPoll(ISG3GuiClient client, IDevice device)
        {
            try
            {
                m_service.AbortPoll(client, device);
            }
            catch (Exception e)
            {
                // ReConnect is called at most once per operation, so there is never more than one
                // retry; a false result skips straight to the log and throw below.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        m_service.AbortPoll(client, device);
                        // Needed because the method returns void; without it a successful retry
                        // would fall through to the logging and throw after the inner block.
                        return;
                    }
                    catch (Exception e1)
                    {
                        // Only the retry's exception is logged here; the first one is not written
                        // to the log on this path.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        // The wrapped inner exception is the first failure e, not e1, so the
                        // retry's error is visible only in the log line above.
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                // Reached only when ReConnect returned false.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                // MethodBase.GetCurrentMethod().Name gives the proxy method's own name, here
                // AbortPoll, as the text of the service exception.
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// The service's boolean is passed back as is; a false result is not treated as a failure
        /// and does not trigger a reconnect, only a thrown exception does.
        /// </summary>
        public bool ClearMemory(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            try
            {
                return m_service.ClearMemory(client, dev, manual_action);
            }
            catch(Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // The retry's result is returned directly, so a caller cannot tell a
                        // first-try answer from one obtained after reconnecting.
                        return m_service.ClearMemory(client, dev, manual_action);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Arguments, including manual_action, are forwarded unchanged on both attempts.
        /// </summary>
        public bool ReadConfig(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            try
            {
                return m_service.ReadConfig(client, dev, manual_action);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.ReadConfig(client, dev, manual_action);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Nothing here checks whether the first attempt took effect before the retry sends the
        /// same request again.
        /// </summary>
        public bool Reset(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            try
            {
                return m_service.Reset(client, dev, manual_action);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.Reset(client, dev, manual_action);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        
        /// <summary>
        /// Follows the same single-retry pattern; when both attempts fail, the caller gets
        /// SG3ServiceException naming SyncClock.
        /// </summary>
        public bool SyncClock(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            try
            {
                return m_service.SyncClock(client, dev, manual_action);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.SyncClock(client, dev, manual_action);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// A false answer comes from the service, while a failed exchange surfaces as
        /// SG3ServiceException, so callers can tell a negative answer from an unanswered question.
        /// </summary>
        public bool GetCanConnectToDevice(ISG3GuiClient client, IDevice device)
        {
            try
            {
                return m_service.GetCanConnectToDevice(client, device);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.GetCanConnectToDevice(client, device);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// As with the other writes, a retry repeats the whole request after reconnecting, without
        /// checking what the first attempt did.
        /// </summary>
        public bool WriteConfigChanges(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            try
            {
                return m_service.WriteConfigChanges(client, dev, manual_action);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.WriteConfigChanges(client, dev, manual_action);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Follows the same pattern; only the boolean result travels back through this proxy.
        /// </summary>
        public bool GetData(ISG3GuiClient client, IDevice dev, bool manual_action)
        {
            try
            {
                return m_service.GetData(client, dev, manual_action);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.GetData(client, dev, manual_action);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Identifies the target by SerialPortInfo rather than by IDevice; the object is forwarded
        /// as received on both attempts.
        /// </summary>
        public bool GetSerialDeviceData(ISG3GuiClient client, SerialPortInfo port_info, bool manual_action)
        {
            try
            {
                return m_service.GetSerialDeviceData(client, port_info, manual_action);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.GetSerialDeviceData(client, port_info, manual_action);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// The optional direct_ip_connection defaults to false at the call site and is passed
        /// explicitly on both attempts, so the service always receives the caller's resolved value;
        /// port is limited to 0 to 65535 by its UInt16 type.
        /// </summary>
        public bool IdentifyDevice(ISG3GuiClient client, string host, UInt16 port, bool manual_action, bool direct_ip_connection = false)
        {
            try
            {
                return m_service.IdentifyDevice(client, host, port, manual_action, direct_ip_connection);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.IdentifyDevice(client, host, port, manual_action, direct_ip_connection);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Serial counterpart of IdentifyDevice, taking SerialPortInfo in place of host and port,
        /// with the same retry and wrapping.
        /// </summary>
        public bool IdentifySerialDevice(ISG3GuiClient client, SerialPortInfo port_info, bool manual_action)
        {
            try
            {
                return m_service.IdentifySerialDevice(client, port_info, manual_action);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.IdentifySerialDevice(client, port_info, manual_action);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// The fully qualified parameter type is the same IDevice imported at the top.
        /// </summary>
        public bool GetDeviceIsBusy(ISG3GuiClient client, Lorlelio.SmartGraph3.BusinessLayer.Device.Model.IDevice device)
        {
            try
            {
                return m_service.GetDeviceIsBusy(client, device);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.GetDeviceIsBusy(client, device);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Targets the device by its ulong identifier rather than by an IDevice; both the
        /// identifier and the firmware file object go to the service unchanged.
        /// </summary>
        public bool InstallDeviceFirmware(ISG3GuiClient client, ulong device_id, IFirmwareUpdateFile firmware_file)
        {
            try
            {
                return m_service.InstallDeviceFirmware(client, device_id, firmware_file);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.InstallDeviceFirmware(client, device_id, firmware_file);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Same firmware file object is handed to the service on the retry; nothing here reopens or
        /// resets it between attempts.
        /// </summary>
        public bool UpdateDeviceFirmware(ISG3GuiClient client, IDevice dev, IFirmwareUpdateFile firmware_file)
        {
            try
            {
                return m_service.UpdateDeviceFirmware(client, dev, firmware_file);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.UpdateDeviceFirmware(client, dev, firmware_file);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Same pattern, forwarding the config file object unchanged on both attempts.
        /// </summary>
        public bool ReadBinaryDeviceConfig(ISG3GuiClient client, IDevice dev, IBinaryDeviceConfigFile config_file)
        {
            try
            {
                return m_service.ReadBinaryDeviceConfig(client, dev, config_file);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.ReadBinaryDeviceConfig(client, dev, config_file);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Same pattern as ReadBinaryDeviceConfig; a retry repeats the full write after a
        /// successful reconnect.
        /// </summary>
        public bool WriteBinaryDeviceConfig(ISG3GuiClient client, IDevice dev, IBinaryDeviceConfigFile config_file)
        {
            try
            {
                return m_service.WriteBinaryDeviceConfig(client, dev, config_file);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.WriteBinaryDeviceConfig(client, dev, config_file);
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e1.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + e.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        #endregion
    }
}
