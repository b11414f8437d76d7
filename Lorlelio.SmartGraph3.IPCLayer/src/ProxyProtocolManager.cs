////////////////////////////////////////////////////////////////////////////////
//
// Lorlelio.SmartGraph3.IPCLayer.Implementation : ProxyProtocolManager
//

using System;
using System.Collections.Generic;
using System.Reflection;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;

using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{

    // --------------------------------------------------------------------------
    // --------------------------------------------------------------------------
     
    internal class ProxyProtocolManager : IProtocolManager, IIPCProtocolManager
    {
        
        // ......................................................................
        // ......................................................................
    
        public event ProtocolEventDelegate ProtocolEventAdded;         
        /// <summary>
        /// Relays a background event to this manager's subscribers: only events of type Protocol
        /// whose EventArguments is an IProtocolEvent are raised again as ProtocolEventAdded, with
        /// this proxy as sender.
        /// </summary>
        public void InvokeDataChangeEvent(ISG3BackgroundEvent evt)
        {
            
            // Other event types are dropped silently, so a shared dispatcher can pass every
            // background event here and each proxy keeps only its own kind.
            if (evt.EventType != SG3BackgroundEventTypeEnum.Protocol)
                return;

            // With no subscribers the event is dropped before its arguments are checked, so even a
            // malformed Protocol event is not logged in that case.
            if(ProtocolEventAdded != null)
            {
                // A safe cast, so arguments of another type become null and land in the else
                // branch instead of throwing.
                IProtocolEvent protocol_evt = evt.EventArguments as IProtocolEvent;
                if (protocol_evt != null)
                {
                    // The forwarding trace is written only while the IPC debug flag is active; the
                    // missing-arguments message below is logged at any level.
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.IPC))
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): forwarding event"); 

                    // Subscribers run synchronously on the caller's thread; an exception thrown by
                    // a handler propagates out of this method.
                    ProtocolEventAdded(this, protocol_evt);
                }
                else
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): no event arguments !?");
            }
        }
        // ......................................................................
        // ......................................................................

        private readonly IIPCBackgroundServices m_service;
        /// <summary>
        /// The connection is used only to call ReConnect after a failed service call; every proxy
        /// method retries through it.
        /// </summary>
        private readonly IClientConnection m_connection;

        /// <summary>
        /// Both references are stored as given, with no null check, so a null argument only fails
        /// later, at the first call that uses it.
        /// </summary>
        public ProxyProtocolManager(IIPCBackgroundServices services, IClientConnection connection)
        {
            this.m_connection = connection;
            this.m_service = services;
        }
        // ......................................................................
        // ......................................................................
        public void AddEvent
        (
          ISG3GuiClient client,
          bool is_error,
          ElementTypeEnum element_type,
          Guid element_id,
          EventTypeEnum event_type,
          SG3ErrorCodeEnum sg3_error_code,
          String additional_object_info,
          String additional_error_text,
          bool notify_user, 
          bool log_event = true
        )
        {
         
            // Each proxy method makes at most two attempts: the service call, then, if it throws
            // and ReConnect returns true, one repeat of the same call.
            try
            {
                m_service.AddEvent(client, is_error, element_type, element_id, event_type, sg3_error_code, additional_object_info, additional_error_text, notify_user, log_event);
            }
            catch (Exception ex)
            {
                // If ReConnect returns false there is no second attempt, and control falls through
                // to log the first exception and rethrow it wrapped.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // The repeat uses the same arguments as the first attempt.
                        m_service.AddEvent(client, is_error, element_type, element_id, event_type, sg3_error_code, additional_object_info, additional_error_text, notify_user, log_event);
                        // This return is needed because a void method would otherwise leave the
                        // try and reach the logging and throw that follow the if block.
                        return;
                    }
                    catch (Exception ex2)
                    {
                        // Only the second exception is logged here, and the throw below leaves the
                        // method, so the first exception is not logged on this path.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        // The wrapped exception is the first failure ex, not ex2, so callers
                        // always see the cause that triggered the reconnect.
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }
                }

                // Reached only when ReConnect returned false.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // ......................................................................
        // ......................................................................
        public bool GetProtocolEntries( DateTime start_date, DateTime end_date, ref List<IProtocolEvent> evt_list )
        {
        
            try
            {
                // The service's bool is returned unchanged, and evt_list is passed by ref so the
                // service can fill it or replace the caller's list.
                return m_service.GetProtocolEntries(start_date, end_date, ref evt_list);
            }
            catch (Exception ex)
            {
                // Same retry pattern as AddEvent; a false return from the service is a normal
                // result and does not cause a reconnect.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // A successful repeat returns directly, so nothing is logged for the first
                        // failure.
                        return m_service.GetProtocolEntries(start_date, end_date, ref evt_list);
                    }
                    catch (Exception ex2)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        // ex2 is logged, but ex from the first attempt is the one wrapped and
                        // thrown.
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // With no reconnect, the first exception is logged and wrapped, and evt_list holds
                // whatever the failed call left in it.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
    }
}
