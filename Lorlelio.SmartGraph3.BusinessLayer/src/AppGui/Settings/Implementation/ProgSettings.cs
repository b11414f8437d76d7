using System;
using System.IO;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation
{
	/// <summary>
	/// Program settings in the main INI file (section MainIniSectionName). Every path follows
	/// AppDataPath, which defaults to &lt;common application data&gt;\SmartGraph3 and is moved by
	/// the INI value AppDataPath; the user path and the log file may be set on their own. The INI
	/// file itself is SmartGraph3.ini in the default data folder unless IniFileName is set.
	/// Reading configures ErrorLog with the log settings.
	/// </summary>
	[Serializable]
	public class ProgSettings : IProgramSettings
	{
		private const string INI_FILE_NAME = "SmartGraph3.ini";
		private const string P_APP_DATA_PATH = "AppDataPath";
		private const string P_USER_SPECIFIC_DATA_PATH = "UserSpecificDataPath";
		private const string P_LOG_FILE_NAME = "LogFileName";
		private const string P_MAX_LOG_SIZE = "MaxLogSize";
		private const string P_ARCHIVE_LOG = "ArchiveLog";
		private const string P_DEBUG_MODE = "DebugMode";
		private const string P_SG3API_ACTIVE = "SG3APIActive";
		private const string P_SG3API_PORT = "SG3APIPort";

		private const ulong DEFAULT_MAX_LOG_SIZE = 10 * 1024 * 1024;
		private const ushort DEFAULT_SG3API_PORT = 8090;

		// null (or empty in the INI) means: follow AppDataPath
		private string m_app_data_path;
		private string m_user_specific_data_path;
		private string m_log_file_name;

		public ProgSettings()
		{
			IniFileName = Path.Combine(DefaultAppDataPath, INI_FILE_NAME);
			SetDefaults();
		}

		private static string DefaultAppDataPath
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SmartGraph3"); }
		}

		private void SetDefaults()
		{
			m_app_data_path = null;
			m_user_specific_data_path = null;
			m_log_file_name = null;
			MaxLogSize = DEFAULT_MAX_LOG_SIZE;
			ArchiveLog = false;
			DebugMode = false;
			SG3APIActive = false;
			SG3APIPort = DEFAULT_SG3API_PORT;
		}

		private static string NullIfEmpty(string value)
		{
			return String.IsNullOrEmpty(value) ? null : value;
		}

		#region IProgramSettings

		public string MainIniSectionName
		{
			get { return "SmartGraph3"; }
		}

		public string IniFileName { get; set; }

		public string AppDataPath
		{
			get { return m_app_data_path ?? DefaultAppDataPath; }
			set { m_app_data_path = NullIfEmpty(value); }
		}

		public string PollConfigDataPath
		{
			get { return Path.Combine(AppDataPath, "PollConfig"); }
		}

		public string UserSpecificDataPath
		{
			get { return m_user_specific_data_path ?? Path.Combine(AppDataPath, "User"); }
			set { m_user_specific_data_path = NullIfEmpty(value); }
		}

		public string MachineSpecificDataPath
		{
			get { return Path.Combine(AppDataPath, "Machine"); }
		}

		public string DownloadPath
		{
			get { return Path.Combine(AppDataPath, "Download"); }
		}

		public string ProtocolPath
		{
			get { return Path.Combine(AppDataPath, "Protocol"); }
		}

		public string LogFileName
		{
			get { return m_log_file_name ?? Path.Combine(Path.Combine(AppDataPath, "Log"), "SmartGraph3.txt"); }
			set { m_log_file_name = NullIfEmpty(value); }
		}

		/// <summary>
		/// Bytes; 0 lets the log grow without limit.
		/// </summary>
		public ulong MaxLogSize { get; set; }

		/// <summary>
		/// A full log is kept under a dated name (true) or dropped (false).
		/// </summary>
		public bool ArchiveLog { get; set; }

		/// <summary>
		/// Turns on every debug category of ErrorLog.
		/// </summary>
		public bool DebugMode { get; private set; }

		public bool SG3APIActive { get; set; }
		public ushort SG3APIPort { get; set; }

		/// <summary>
		/// A missing file or value leaves its default; then ErrorLog takes the log settings.
		/// </summary>
		public bool ReadProgramSettings()
		{
			bool ret_val = true;

			try
			{
				IniFile ini_file = new IniFile(IniFileName);
				string section = MainIniSectionName;

				SetDefaults();
				m_app_data_path = NullIfEmpty(ini_file.IniReadUniString(section, P_APP_DATA_PATH, ""));
				m_user_specific_data_path = NullIfEmpty(ini_file.IniReadUniString(section, P_USER_SPECIFIC_DATA_PATH, ""));
				m_log_file_name = NullIfEmpty(ini_file.IniReadUniString(section, P_LOG_FILE_NAME, ""));
				MaxLogSize = ini_file.IniReadUInt64(section, P_MAX_LOG_SIZE, DEFAULT_MAX_LOG_SIZE);
				ArchiveLog = ini_file.IniReadBool(section, P_ARCHIVE_LOG, false);
				DebugMode = ini_file.IniReadBool(section, P_DEBUG_MODE, false);
				SG3APIActive = ini_file.IniReadBool(section, P_SG3API_ACTIVE, false);
				SG3APIPort = ini_file.IniReadUInt16(section, P_SG3API_PORT, DEFAULT_SG3API_PORT);
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** reading {2} - {3}",
					MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, IniFileName, ex.ToString());
				ret_val = false;
			}

			ErrorLog.Configure(LogFileName, MaxLogSize, ArchiveLog, DebugMode);
			return ret_val;
		}

		/// <summary>
		/// Paths that follow AppDataPath are written empty, so they keep following it.
		/// </summary>
		public bool WriteToIni(IniFile ini_file, string section)
		{
			try
			{
				return ini_file.IniWriteUniString(section, P_APP_DATA_PATH, m_app_data_path)
					&& ini_file.IniWriteUniString(section, P_USER_SPECIFIC_DATA_PATH, m_user_specific_data_path)
					&& ini_file.IniWriteUniString(section, P_LOG_FILE_NAME, m_log_file_name)
					&& ini_file.IniWriteUInt64(section, P_MAX_LOG_SIZE, MaxLogSize)
					&& ini_file.IniWriteBool(section, P_ARCHIVE_LOG, ArchiveLog)
					&& ini_file.IniWriteBool(section, P_DEBUG_MODE, DebugMode)
					&& ini_file.IniWriteBool(section, P_SG3API_ACTIVE, SG3APIActive)
					&& ini_file.IniWriteUInt16(section, P_SG3API_PORT, SG3APIPort);
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** writing [{2}] - {3}",
					MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, section, ex.ToString());
				return false;
			}
		}

		public bool WriteProgramSettings()
		{
			return WriteToIni(new IniFile(IniFileName), MainIniSectionName);
		}

		#endregion
	}
}
