/*
 * Proxies the USB-monitor contract to the background service over IPC. Incoming background events
 * are filtered for the firmware-needed type and re-raised locally. The one outgoing query calls
 * the service, and on failure asks the shared connection to reconnect and retries once, otherwise
 * logging and throwing SG3ServiceException around the first exception.
 */
using System;
using System.Reflection;
using Lorlelio.Tools.Logging;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;

namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{
    internal class ProxyUSBMonitor : IUSBMonitor, IIPCUSBMonitor
    {
        private readonly IIPCBackgroundServices m_service;
        private readonly IClientConnection m_connection;
        public ProxyUSBMonitor(IIPCBackgroundServices service, IClientConnection connection)
        {
            m_connection = connection;
            m_service = service;
        }

        #region IUSBMonitor interface 

        /// <summary>
        /// Raised only from InvokeNewDeviceNeedsFirmwareEvent below.
        /// </summary>
        public event NewDeviceNeedsFirmwareEvent NewDeviceNeedsFirmware;

        public void InvokeNewDeviceNeedsFirmwareEvent(ISG3BackgroundEvent evt)
        {
            // Events of other types are ignored without logging.
            if (evt.EventType != SG3BackgroundEventTypeEnum.NewDeviceNeedsFirmwareEvent) { return; }
            if (NewDeviceNeedsFirmware != null)
            {
                // Null arguments and arguments of another type both give null here and go to the
                // error log below.
                INewDeviceNeedsFirmwareEventArguments ndnf_args = evt.EventArguments as INewDeviceNeedsFirmwareEventArguments;
                if (ndnf_args != null)
                {
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.Low))
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): forwarding event");
                    }
                    // The sender passed is null, unlike ProxyDeviceManager, which passes itself,
                    // so handlers cannot rely on the sender argument.
                    NewDeviceNeedsFirmware(null, ndnf_args);
                }
                else
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): no event arguments !?");
                }
            }
        }

        #endregion

        #region IIPCUSBMonitor
        /// <summary>
        /// On failure ReConnect is tried once; if both attempts throw, the first exception is
        /// wrapped and the second is only logged.
        /// </summary>
        public bool GetDeviceIsConnected(ulong device_specific_id)
        {
            try
            {
                return m_service.GetDeviceIsConnected(device_specific_id);
            }
            catch (Exception e)
            {
                if (m_connection.ReConnect())
                {
                    try
                    {
                        return m_service.GetDeviceIsConnected(device_specific_id);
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
