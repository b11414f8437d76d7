/*
 * Starts the background services, then starts a .NET Remoting TCP server from an XML config built
 * from a template and written to a temp file. The port and bind host come from the program and IPC
 * settings. If the remoting setup fails, the error is logged, processing is stopped, the service
 * base is asked to stop, and the exception is rethrown. The same service base is handed to the
 * background services and later used to stop the service.
 */
using System;
using System.Reflection;
using System.IO;
using System.Runtime.Remoting;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BackgroundServices.Implementation;
using Lorlelio.Tools.Logging;


namespace Lorlelio.SmartGraph3.Service
{
	public class SG3ServiceImplementation
	{
		/// <summary>
		/// Host service handed to the background services and used by EndService to stop the
		/// service; it may be null, so EndService checks it before calling Stop.
		/// </summary>
		readonly ISG3ServiceBase m_service_base = null;

		const string SERVER_CONFIG_CAS = 
			@"<?xml version=""1.0"" encoding=""utf-8"" ?>
<configuration>
  <system.runtime.remoting>
    <application>
      <service>
        <activated 
              type=""Lorlelio.SmartGraph3.Service.Remoting.RemotingBackgroundServicesServer, Lorlelio.SmartGraph3.Service""
              objectUri=""SmartGraph3Service""
          />
      </service>
      <channels>
        <channel ref=""tcp"" port=""{0}""/>
      </channels>
    </application>
  </system.runtime.remoting>
</configuration>";

		/// <summary>
		/// The template StartRemotingServer uses: {0} is the port and {1} the bind host, and the
		/// 3650-day lease and renew times keep the singleton from being collected between calls.
		/// </summary>
		const string SERVER_CONFIG_SINGLETON = 
			@"<?xml version=""1.0"" encoding=""utf-8"" ?>
<configuration>
  <system.runtime.remoting>
    <application>
      <service>
        <wellknown 
              type=""Lorlelio.SmartGraph3.Service.Remoting.RemotingBackgroundServicesServer, Lorlelio.SmartGraph3.Service""
              objectUri=""SmartGraph3Service""
              mode=""Singleton""/>
      </service>
      <channels>
        <channel ref=""tcp"" port=""{0}"" bindTo=""{1}""/>
      </channels>
      <lifetime 
         leaseTime=""3650D""
         renewOnCallTime=""3650D""
         leaseManagerPollTime=""1S""
      />
    </application>
  </system.runtime.remoting>
</configuration>";

		const string SERVER_CONFIG_SINGLE_CALL = 
			@"<?xml version=""1.0"" encoding=""utf-8"" ?>
<configuration>
  <system.runtime.remoting>
    <application>
      <service>
        <wellknown 
              type=""Lorlelio.SmartGraph3.Service.Remoting.RemotingBackgroundServicesServer, Lorlelio.SmartGraph3.Service""
              objectUri=""SmartGraph3Service""
              mode=""SingleCall""/>
      </service>
      <channels>
        <channel ref=""tcp"" port=""{0}""/>
      </channels>
    </application>
  </system.runtime.remoting>
</configuration>";

		public SG3ServiceImplementation(ISG3ServiceBase service_base)
		{
			m_service_base = service_base;
		}

		private IIPCSettings GetIPCListenSettings()
		{
			// Program settings are read first because IPCSettings is built from them.
			IProgramSettings appset = new ProgSettings();
			appset.ReadProgramSettings();

			IIPCSettings ipcset = new IPCSettings(appset);
			ipcset.ReadSettings();

			return ipcset;
		}

		/// <summary>
		/// Background services start before the remoting server, so remote calls arrive only after
		/// the services are running.
		/// </summary>
		public void StartProcessing()
		{
			//Start Background Services
			SG3BackgroundServices.Instance.StartServices(m_service_base);

			//Start Remoting Server
			StartRemotingServer();
		}

		void StartRemotingServer()
		{
			try
			{
				// GetTempFileName creates an empty file whose path is then filled with the
				// formatted config.
				string remoting_configfile = System.IO.Path.GetTempFileName();

				//write config file
				using (StreamWriter sw = new StreamWriter(remoting_configfile))
				{
					IIPCSettings ipc_settings = GetIPCListenSettings();
					// the server listens at the configured service host only
					sw.Write(SERVER_CONFIG_SINGLETON, ipc_settings.ServicePort, ipc_settings.ServiceHost);
				}
				
				//configure remoting service
				RemotingConfiguration.Configure(remoting_configfile, false);
				// Once Configure has loaded the config, the temp file is no longer needed.
				File.Delete(remoting_configfile);
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog
					(
					typeof(SG3ServiceImplementation)+"."+MethodInfo.GetCurrentMethod().Name+"(): {0}",
					exc.ToString()
					);
				// Shuts everything down before rethrowing, so the caller sees the failure and the
				// service does not keep running half-started.
				EndService();
				throw;
			}
		}


		public void StopProcessing()
		{
			ErrorLog.WriteLog
				(
				typeof(SG3ServiceImplementation)+"."+MethodInfo.GetCurrentMethod().Name+"(): shutting down.."
				);

			// A failure while stopping is logged and swallowed, so EndService still goes on to
			// notify the service base.
			try
			{
				SG3BackgroundServices.Instance.StopServices();
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog
					(
					typeof(SG3ServiceImplementation)+"."+MethodInfo.GetCurrentMethod().Name+"(): {0}",
					exc.ToString()
					);
			}
		}

		void EndService()
		{
			//stop services
			StopProcessing();

			//inform service manager about service stop
			try
			{
				if (m_service_base != null)
				{
					m_service_base.Stop();
				}
			}
			catch (Exception exc)
			{
				ErrorLog.WriteLog
					(
					typeof(SG3ServiceImplementation) + "." + MethodInfo.GetCurrentMethod().Name + "() : exception trying to end service ! - {0}",
					exc.ToString()
					);
			}
		}
	}
}
