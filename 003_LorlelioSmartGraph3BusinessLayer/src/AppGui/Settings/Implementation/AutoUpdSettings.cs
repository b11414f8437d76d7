using System;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation
{
	/// <summary>
	/// The software auto-update settings, section [AutoUpdate] of the program's INI file. They
	/// hold no value yet: the values come with the auto-update manager that uses them.
	/// </summary>
	[Serializable]
	public class AutoUpdSettings : IAutoUpdateSettings
	{
		private readonly IProgramSettings m_program_settings;

		public AutoUpdSettings(IProgramSettings program_settings)
		{
			m_program_settings = program_settings;
		}

		public bool ReadIni()
		{
			return true;
		}

		public bool WriteIni()
		{
			return true;
		}
	}
}
