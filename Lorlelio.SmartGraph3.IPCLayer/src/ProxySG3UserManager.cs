////////////////////////////////////////////////////////////////////////////////
//
// Lorlelio.SmartGraph3.IPCLayer.Implementation : ProxySG3UserManager
//

using System;
using System.Reflection;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{

    // --------------------------------------------------------------------------
    // --------------------------------------------------------------------------
     
    internal class ProxySG3UserManager : ISmartGraphUserManager, IIPCSmartGraphUserManager
    {
        /// <summary>
        /// Remote service that receives every user-management call once it is made over IPC.
        /// </summary>
        private readonly IIPCBackgroundServices m_service;
        /// <summary>
        /// Used only to attempt a reconnect after a service call has thrown.
        /// </summary>
        private readonly IClientConnection m_connection;
        
        /// <summary>
        /// Both arguments are stored without a null check; a null only shows up as an exception at
        /// the first call, which is then wrapped after the reconnect step.
        /// </summary>
        public ProxySG3UserManager(IIPCBackgroundServices services, IClientConnection connection)
        {
            this.m_connection = connection;
            m_service = services;
        }

        // ......................................................................
        // ......................................................................

        public SG3UserErrorEnum AddUser(ISG3GuiClient client, ISG3User user)
        {
            // The service's SG3UserErrorEnum is passed back unchanged, so a failure reported as an
            // error code is not retried; only an exception causes a reconnect.
            try
            {
                // First attempt.
                return m_service.AddUser(client, user);
            }
            catch (Exception ex)
            {
                // When ReConnect returns false, the catch block skips the repeat and goes straight
                // to logging and throwing.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // The same client and user are sent again, and nothing here checks whether
                        // the first attempt had already taken effect on the service side.
                        return m_service.AddUser(client, user);
                    }
                    catch (Exception ex2)
                    {
                        // Only the second failure is logged on this path.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        // The original exception ex is wrapped, not ex2, so the caller sees the
                        // first cause.
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // Reached only when no reconnect was made.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                // Callers receive SG3ServiceException for any transport failure, never the raw
                // exception.
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        // ......................................................................
        // ......................................................................

        public SG3UserErrorEnum DeleteUser(ISG3GuiClient client, ISG3User user)
        {
            try
            {
                // The result code comes straight from the service; this proxy does not read it.
                return m_service.DeleteUser(client, user);
            }
            catch (Exception ex)
            {
                // Retry happens only after an exception, and at most once.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // The same user object is sent in the repeated delete request.
                        return m_service.DeleteUser(client, user);
                    }
                    catch (Exception ex2)
                    {
                        // Logged with the declaring type and method name taken by reflection at
                        // run time.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // The first failure is logged only when no second attempt was made.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // ......................................................................
        // ......................................................................

        public SG3UserErrorEnum UpdateUser(ISG3GuiClient client, ISG3User user)
        {
            try
            {
                // The service's result code is returned as is.
                return m_service.UpdateUser(client, user);
            }
            catch (Exception ex)
            {
                // A reconnect returning true leads to exactly one repeat.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // A repeat that succeeds returns its own result, and the first exception
                        // is not logged.
                        return m_service.UpdateUser(client, user);
                    }
                    catch (Exception ex2)
                    {
                        // The second exception text goes to the log; the first is carried inside
                        // the thrown wrapper.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // Path with no reconnect: log ex, then wrap it.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // ......................................................................
        // ......................................................................

        public ISG3UserDictionary GetUserList(ISG3GuiClient client)
        {
            try
            {
                // The dictionary object comes from the service and is passed to the caller without
                // being copied or checked.
                return m_service.GetUserList(client);
            }
            catch (Exception ex)
            {
                // Same single-retry rule as the other user calls.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // A null result from the service is returned as is and is not treated as a
                        // failure.
                        return m_service.GetUserList(client);
                    }
                    catch (Exception ex2)
                    {
                        // Only ex2 is logged before rethrow.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // No reconnect was made, so ex is logged here.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }
        
        
        }

        // ......................................................................
        // ......................................................................

        public ISG3User GetUserByName(ISG3GuiClient client, String name)
        {
            try
            {
                // The name is passed unchecked, so an empty or null name goes to the service just
                // like any other.
                return m_service.GetUserByName(client, name);
            }
            catch (Exception ex)
            {
                // A lookup that finds nothing only triggers a retry if the service throws, not if
                // it returns null.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // Repeat lookup with the same name.
                        return m_service.GetUserByName(client, name);
                    }
                    catch (Exception ex2)
                    {
                        // ex2 is logged, and ex is still the one wrapped below.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // First-attempt failure logged when ReConnect returned false.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }            
        
        }

        // ......................................................................
        // ......................................................................

        public ISG3User GetUserById(ISG3GuiClient client, Guid user_id)
        {
            try
            {
                // The Guid is passed to the service unchanged, including Guid.Empty.
                return m_service.GetUserById(client, user_id);
            }
            catch (Exception ex)
            {
                // Reconnect and a single retry, as in the other proxy methods.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // The repeated lookup result is returned directly.
                        return m_service.GetUserById(client, user_id);
                    }
                    catch (Exception ex2)
                    {
                        // Second failure logged; the wrapper below still carries the first.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // Reached only without a successful reconnect.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }            
        }

        // ......................................................................
        // ......................................................................

        public bool GetUserAuthorizationEnabled(ISG3GuiClient client)
        {
            try
            {
                // The bool comes straight from the service; no default is assumed when the service
                // cannot be reached, because that case throws instead.
                return m_service.GetUserAuthorizationEnabled(client);
            }
            catch (Exception ex)
            {
                // A failure to reconnect means the caller gets an exception, never a false value.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // Repeat query after the reconnect.
                        return m_service.GetUserAuthorizationEnabled(client);
                    }
                    catch (Exception ex2)
                    {
                        // ex2 is logged here, and ex is wrapped.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // Only the first failure exists on this path, so it is the one logged.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }            
        }

        // ......................................................................
        // ......................................................................

        public SG3UserErrorEnum DisableUserAuthentication(ISG3GuiClient client)
        {
            try
            {
                // The service's result code is returned as is; only exceptions lead to the
                // reconnect below.
                return m_service.DisableUserAuthentication(client);
            }
            catch (Exception ex)
            {
                // At most one reconnect and one repeat per call.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // The repeat sends the same client again.
                        return m_service.DisableUserAuthentication(client);
                    }
                    catch (Exception ex2)
                    {
                        // Second failure logged; the thrown wrapper holds the first one.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // Logged only when no repeat was attempted.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }                    
        }
 }
}
