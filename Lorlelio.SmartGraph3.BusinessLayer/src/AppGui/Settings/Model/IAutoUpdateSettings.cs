using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model
{
	public interface IAutoUpdateSettings
	{
		bool ReadIni();
		bool WriteIni();

		/// <summary>
		/// Whether the program looks for a new version by itself, every CheckIntervalDays days.
		/// </summary>
		bool AutoCheckActive { get; set; }
		int CheckIntervalDays { get; set; }
		DateTime LastCheck { get; set; }

		/// <summary>
		/// Where the update description (FileVersion, FileUrl) is fetched; empty: no check.
		/// </summary>
		string UpdateUrl { get; }
	}
}
