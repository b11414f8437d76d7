/*
 * Keeps the logo image path in section [Gui] of the program's INI file and shows that image in a
 * WPF Image. ReadGuiSettings loads the path and WriteGuiSettings stores it back. AssignLogo goes
 * through LogoFile, so it uses the default whenever no path is set.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation
{
	/// <summary>
	/// GUI settings in section [Gui] of the program's INI file: the logo image file (Logo.png in
	/// the program's folder unless set).
	/// </summary>
	[Serializable]
	public class GuiSettings : IGuiSettings
	{
		private const string SECTION = "Gui";
		private const string P_LOGO_FILE = "LogoFile";

		private readonly IProgramSettings m_program_settings;
		private string m_logo_file;	///< null: the default logo

		public GuiSettings(IProgramSettings program_settings)
		{
			m_program_settings = program_settings;
		}

		private string LogoFile
		{
			get { return m_logo_file ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logo.png"); }
		}

		public bool ReadGuiSettings()
		{
			try
			{
				string logo_file = new IniFile(m_program_settings.IniFileName).IniReadUniString(SECTION, P_LOGO_FILE, "");
				// An empty or missing value becomes null, so LogoFile falls back to the default
				// instead of resolving an empty path.
				m_logo_file = String.IsNullOrEmpty(logo_file) ? null : logo_file;
				return true;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
					MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				return false;
			}
		}

		public bool WriteGuiSettings()
		{
			// Writes m_logo_file rather than LogoFile, so the resolved default path is never
			// stored and keeps following the program folder.
			return new IniFile(m_program_settings.IniFileName).IniWriteUniString(SECTION, P_LOGO_FILE, m_logo_file);
		}

		/// <summary>
		/// Without a logo file the image stays empty.
		/// </summary>
		public void AssignLogo(Image image)
		{
			try
			{
				if (File.Exists(LogoFile))
				{
					// GetFullPath turns a relative path from the INI file into an absolute one, as
					// Uri(string) needs; a failure is logged and the image's source is left
					// unchanged.
					image.Source = new BitmapImage(new Uri(Path.GetFullPath(LogoFile)));
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** logo {2} - {3}",
					MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, LogoFile, ex.ToString());
			}
		}
	}
}
