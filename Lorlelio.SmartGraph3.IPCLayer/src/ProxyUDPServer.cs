////////////////////////////////////////////////////////////////////////////////
//
// Lorlelio.SmartGraph3.IPCLayer.Implementation : ProxyUDPServer
//

using System;
using System.Reflection;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;

using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;

using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{

    // --------------------------------------------------------------------------
    // --------------------------------------------------------------------------
     
    internal class ProxyUDPServer : IUDPServer, IIPCUDPServer
    {

        // ......................................................................
        // ......................................................................

        public event UDPDeviceListChangedEvent UDPDeviceListChanged;
        /// <summary>
        /// Relays a background event to UDPDeviceListChanged subscribers, but only for
        /// UDPDeviceListChanged events that carry IUDPDeviceListChangedEventArguments; the event is
        /// raised again with this proxy as sender.
        /// </summary>
        public void InvokeUDPDeviceListChanged(ISG3BackgroundEvent evt)
        {
         
            // Events of any other type are ignored without logging, so one dispatcher can give
            // every event to each proxy.
            if (evt.EventType != SG3BackgroundEventTypeEnum.UDPDeviceListChanged)
                return;

            // With no subscribers, nothing is checked or logged, even if the arguments are
            // missing.
            if (UDPDeviceListChanged != null)
            {
                // A safe cast: null or wrong-typed arguments give null instead of throwing.
                IUDPDeviceListChangedEventArguments udp_dev_list_evt 
                    = evt.EventArguments as IUDPDeviceListChangedEventArguments;
                
                // Only typed arguments are forwarded; otherwise the else branch logs at any debug
                // level.
                if (udp_dev_list_evt != null)
                {
                    // The forwarding trace appears only while the IPC debug flag is set.
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.IPC))
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): forwarding event"); 
                    
                    // Handlers run synchronously here, and their exceptions propagate to the
                    // caller.
                    UDPDeviceListChanged(this, udp_dev_list_evt);
                }
                else
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): no event arguments !?");
       
            }
        }

        // ......................................................................
        // ......................................................................

        private readonly IIPCBackgroundServices m_service;
        /// <summary>
        /// Used only to reconnect after a failed service call.
        /// </summary>
        private readonly IClientConnection m_connection;
        
        /// <summary>
        /// Stored as given; a null only fails when a method first uses it.
        /// </summary>
        public ProxyUDPServer(IIPCBackgroundServices service, IClientConnection connection)
        {
            // Only the catch blocks below use the connection.
            this.m_connection = connection;
            m_service = service;
        }

        // ......................................................................
        // ......................................................................

        public IUDPNetworkDeviceList GetUDPDeviceList(ISG3GuiClient client)
        {
            // The device list is fetched once, with one repeat only after an exception followed by
            // a successful ReConnect.
            try
            {
                // The list object from the service is returned without a null check or copy.
                return m_service.GetUDPDeviceList(client);
            }
            catch (Exception ex)
            {
                // If ReConnect returns false, the first exception is logged and wrapped.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // The result of the repeat is returned directly.
                        return m_service.GetUDPDeviceList(client);
                    }
                    catch (Exception ex2)
                    {
                        // ex2 is logged; ex stays the wrapped cause.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // Reached only when there was no reconnect.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }            
        }

        // ......................................................................
        // ......................................................................

        public void SendBroadCastScan(ISG3GuiClient client, bool clear_list)
        {
            // The scan request and its clear_list flag are sent on, with one retry after a
            // reconnect.
            try
            {
                // A void call, so success simply falls through to the end of the method.
                m_service.SendBroadCastScan(client, clear_list);
            }
            catch (Exception ex)
            {
                // A reconnect returning true gives one repeat with the same clear_list value.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // The scan is sent again, and nothing here checks whether the first
                        // request had started a scan.
                        m_service.SendBroadCastScan(client, clear_list);
                        // The return keeps a successful repeat from reaching the throw below.
                        return;
                    }
                    catch (Exception ex2)
                    {
                        // Second failure logged; the thrown wrapper carries the first.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // Path with no reconnect: log the first exception and wrap it.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // ......................................................................
        // ......................................................................

        public void SendEditedNetworkConfig(ISG3GuiClient client, IUDPNetworkDevice udp_dev)
        {
         
            // The edited device is sent on unchanged; any validation of its settings is left to
            // the service.
            try
            {
                // First attempt.
                m_service.SendEditedNetworkConfig(client, udp_dev);
            }
            catch (Exception ex)
            {
                // A single reconnect-and-repeat, as in the other methods.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // The same udp_dev object is sent again.
                        m_service.SendEditedNetworkConfig(client, udp_dev);
                        // Returns early after a successful repeat.
                        return;
                    }
                    catch (Exception ex2)
                    {
                        // ex2 is logged, but the exception thrown below wraps ex.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // Logged only when ReConnect returned false.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
