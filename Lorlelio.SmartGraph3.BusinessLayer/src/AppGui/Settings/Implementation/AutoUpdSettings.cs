/*
 * Holds the auto-update options and moves them between this object and section [AutoUpdate] of the
 * INI file the program settings name: the constructor sets defaults, ReadIni lays over them
 * whatever keys the file has, WriteIni stores all four back.
 */
using System;
using System.Globalization;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation
{
	/// <summary>
	/// The software auto-update settings, section [AutoUpdate] of the program's INI file, as the
	/// GUI's auto-update manager uses them.
	/// </summary>
	[Serializable]
	public class AutoUpdSettings : IAutoUpdateSettings
	{
		private const string SECTION = "AutoUpdate";

		private readonly IProgramSettings m_program_settings;

		public AutoUpdSettings(IProgramSettings program_settings)
		{
			m_program_settings = program_settings;
			AutoCheckActive = true;
			CheckIntervalDays = 7;
			LastCheck = DateTime.MinValue;
			UpdateUrl = "";
		}

		public bool AutoCheckActive { get; set; }
		public int CheckIntervalDays { get; set; }
		public DateTime LastCheck { get; set; }
		public string UpdateUrl { get; private set; }

		public bool ReadIni()
		{
			try
			{
				IniFile ini = new IniFile(m_program_settings.IniFileName);
				// Each read passes the current value as its fallback, so a missing key keeps the
				// constructor default or the value from an earlier read.
				AutoCheckActive = ini.IniReadBool(SECTION, "AutoCheckActive", AutoCheckActive);
				CheckIntervalDays = ini.IniReadInt32(SECTION, "CheckIntervalDays", CheckIntervalDays);
				UpdateUrl = ini.IniReadUniString(SECTION, "UpdateUrl", UpdateUrl);
				DateTime last_check;
				// WriteIni stores LastCheck in the round-trip "o" form; RoundtripKind restores its
				// Kind, and an empty or unparsable value leaves LastCheck as it was.
				if (DateTime.TryParse(ini.IniReadUniString(SECTION, "LastCheck", ""), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out last_check))
					LastCheck = last_check;
				return true;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}

		public bool WriteIni()
		{
			IniFile ini = new IniFile(m_program_settings.IniFileName);
			// The && chain stops at the first write that returns false, so the keys after it are
			// not written and the result is false.
			return ini.IniWriteBool(SECTION, "AutoCheckActive", AutoCheckActive)
			       && ini.IniWriteInt32(SECTION, "CheckIntervalDays", CheckIntervalDays)
			       && ini.IniWriteUniString(SECTION, "UpdateUrl", UpdateUrl)
			       && ini.IniWriteUniString(SECTION, "LastCheck", LastCheck.ToString("o", CultureInfo.InvariantCulture));
		}
	}
}
