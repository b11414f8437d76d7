////////////////////////////////////////////////////////////////////////////////
//
// Lorlelio.SmartGraph3.IPCLayer.Implementation : ProxySmartGraph3API
//

using System;
using System.Reflection;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;

using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{

    // --------------------------------------------------------------------------
    // --------------------------------------------------------------------------
     
    internal class ProxySmartGraph3API : ISmartGraph3APIServer, IIPCSmartGraph3API
    {
        /// <summary>
        /// Remote service that receives the start and stop requests for the API.
        /// </summary>
        private readonly IIPCBackgroundServices m_service;
        /// <summary>
        /// Used only to try a reconnect after a failed call.
        /// </summary>
        private readonly IClientConnection m_connection;
        
        /// <summary>
        /// References are stored without validation, and a null surfaces at the first StartAPI or
        /// StopAPI call.
        /// </summary>
        public ProxySmartGraph3API(IIPCBackgroundServices service, IClientConnection connection)
        {
            // Only the reconnect path uses the connection.
            this.m_connection = connection;
            m_service = service;
        }

        // ......................................................................
        // ......................................................................
        public void StartAPI()
        {
            // Start is tried once, and repeated once only if it throws and ReConnect returns true.
            try
            {
                // Returns normally when the service call completes without throwing.
                m_service.StartAPI();
            }
            catch (Exception ex)
            {
                // If ReConnect returns false there is no second attempt.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // After a reconnect, the start request is sent again with no check of
                        // whether the first one reached the service.
                        m_service.StartAPI();
                        // Needed so that a successful repeat skips the logging and throw below.
                        return;
                    }
                    catch (Exception ex2)
                    {
                        // ex2 is logged, and the first exception is the one wrapped.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        // Callers always see the first failure as the inner exception.
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // Path with no reconnect.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
          
        // ......................................................................
        // ......................................................................

        public void StopAPI()
        {
            // Same single-retry pattern as StartAPI.
            try
            {
                // First stop attempt.
                m_service.StopAPI();
            }
            catch (Exception ex)
            {
                // A reconnect returning true allows one repeat.
                if (m_connection.ReConnect())
                {
                    try
                    {
                        // The stop request is sent again after the reconnect.
                        m_service.StopAPI();
                        // Returns early so the catch block does not go on to throw.
                        return;
                    }
                    catch (Exception ex2)
                    {
                        // The second failure is logged before the first is wrapped.
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex2.ToString());
                        throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
                    }

                }

                // Reached only when ReConnect returned false.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                throw new SG3ServiceException(MethodBase.GetCurrentMethod().Name, ex);
            }            
        }

    }
}
