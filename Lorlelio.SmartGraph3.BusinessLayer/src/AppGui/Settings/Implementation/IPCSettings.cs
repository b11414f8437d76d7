/*
 * Holds where the service's remoting server is reached and whether the GUI uses it, read from
 * section [IPC] of the INI file the program settings name.
 */
using System;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation
{
	/// <summary>
	/// The IPC settings in section [IPC] of the program's INI file: ServiceHost, ServicePort,
	/// UseService. Missing values keep their defaults (this machine, port 8765, engine in the
	/// GUI's process).
	/// </summary>
	[Serializable]
	public class IPCSettings : IIPCSettings
	{
		private const string SECTION = "IPC";
		private const string DEFAULT_SERVICE_HOST = "127.0.0.1";
		private const ushort DEFAULT_SERVICE_PORT = 8765;

		private readonly IProgramSettings m_program_settings;

		public IPCSettings(IProgramSettings program_settings)
		{
			m_program_settings = program_settings;
			ServiceHost = DEFAULT_SERVICE_HOST;
			ServicePort = DEFAULT_SERVICE_PORT;
		}

		public string ServiceHost { get; private set; }
		public ushort ServicePort { get; private set; }
		public bool UseService { get; private set; }

		/// <summary>
		/// On an exception, the properties read before it keep their new values and the later ones
		/// keep their old values.
		/// </summary>
		public bool ReadSettings()
		{
			try
			{
				IniFile ini_file = new IniFile(m_program_settings.IniFileName);

				// The fallbacks are the constants rather than the current values, so on every read
				// a missing key resets its property to the default; UseService falls back to
				// false.
				ServiceHost = ini_file.IniReadUniString(SECTION, "ServiceHost", DEFAULT_SERVICE_HOST);
				ServicePort = ini_file.IniReadUInt16(SECTION, "ServicePort", DEFAULT_SERVICE_PORT);
				UseService = ini_file.IniReadBool(SECTION, "UseService", false);
				return true;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
					MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}
	}
}
