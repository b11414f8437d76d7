/*
 * Forwards three per-user config file operations (existence check, write and read) to the
 * background service given in the constructor, retrying each at most once after a reconnect. Each
 * method calls the service. On any exception it asks the connection to reconnect, and only if
 * ReConnect returns true does it repeat the same call a single time. A failure that cannot be
 * retried, and a failed retry, are both written to the error log and raised as an
 * SG3ServiceException named after the method.
 */
using System;
using System.Reflection;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;

namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{
  internal class ProxyUserSpecificConfigFileStore : IUserSpecificConfigFileStore
  {
    private readonly IIPCBackgroundServices m_service;
    /// <summary>
    /// Used only after a failed call: its ReConnect result decides whether the call is retried once
    /// or the error is raised at once.
    /// </summary>
    private readonly IClientConnection m_connection;

    public ProxyUserSpecificConfigFileStore(IIPCBackgroundServices service, IClientConnection connection)
    {
      m_connection = connection;
      m_service = service;
    }

    #region IUserSpecificConfigFileStore Members

    public bool ConfigFileExists(ISG3User user, string filename)
    {
      try
      {
        return m_service.ConfigFileExists(user, filename);
      }
      catch (Exception ex)
      {
        // If the first call throws and ReConnect returns false, control falls through to the log
        // and throw below. If it returns true, a second failure is logged here with the retry's
        // own exception, so no call is made more than twice.
        if (m_connection.ReConnect() == true)
        {
          try
          {
            return m_service.ConfigFileExists(user, filename);
          }
          catch (Exception ex2)
          {
            ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "(): *** exception *** " + ex2);
            throw new SG3ServiceException(MethodInfo.GetCurrentMethod().Name, ex);
          }
        }
        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "(): *** exception *** " + ex);
        throw new SG3ServiceException(MethodInfo.GetCurrentMethod().Name, ex);
      }
    }

    /// <summary>
    /// Returns the service's bool result unchanged; the proxy neither inspects content nor checks
    /// it for null.
    /// </summary>
    public bool WriteConfigFile(ISG3User user, string filename, byte[] content)
    {
      try
      {
        return m_service.WriteConfigFile(user, filename, content);
      }
      catch (Exception ex)
      {
        if (m_connection.ReConnect() == true)
        {
          try
          {
            return m_service.WriteConfigFile(user, filename, content);
          }
          catch (Exception ex2)
          {
            ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "(): *** exception *** " + ex2);
            throw new SG3ServiceException(MethodInfo.GetCurrentMethod().Name, ex);
          }
        }
        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "(): *** exception *** " + ex);
        throw new SG3ServiceException(MethodInfo.GetCurrentMethod().Name, ex);
      }
    }

    public bool ReadConfigFile(ISG3User user, string filename, ref byte[] content)
    {
      try
      {
        // Because content is passed by ref, whatever the service assigns reaches the caller, and a
        // retry starts from whatever value content holds after the failed first attempt.
        return m_service.ReadConfigFile(user, filename, ref content);
      }
      catch (Exception ex)
      {
        if (m_connection.ReConnect() == true)
        {
          try
          {
            return m_service.ReadConfigFile(user, filename, ref content);
          }
          catch (Exception ex2)
          {
            ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "(): *** exception *** " + ex2);
            throw new SG3ServiceException(MethodInfo.GetCurrentMethod().Name, ex);
          }
        }
        ErrorLog.WriteLog(MethodInfo.GetCurrentMethod().DeclaringType + "." + MethodInfo.GetCurrentMethod().Name + "(): *** exception *** " + ex);
        throw new SG3ServiceException(MethodInfo.GetCurrentMethod().Name, ex);
      }
    }

    #endregion
  }
}
