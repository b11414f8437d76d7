using System;
using System.Reflection;
using System.Windows.Media;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation
{
	/// <summary>
	/// Diagram settings in the files the caller names: the background colour in section
	/// [DiagramBackgroundColor] ("#AARRGGBB", white by default). The diagram configuration
	/// (section [Diagram]) holds no value of its own yet.
	/// </summary>
	public class DiaSettings : IDiagramSettings
	{
		private const string BG_COLOR_SECTION = "DiagramBackgroundColor";
		private const string P_COLOR = "Color";

		private readonly IProgramSettings m_program_settings;
		private readonly ILanguageSettings m_language_settings;

		public DiaSettings(IProgramSettings program_settings, ILanguageSettings language_settings)
		{
			m_program_settings = program_settings;
			m_language_settings = language_settings;
			DiagramBackgroundColor = Colors.White;
		}

		/// <summary>
		/// Raised by InvokeColorChangeEvent.
		/// </summary>
		public event EventHandler ColorChangeEvent;

		public Color DiagramBackgroundColor { get; set; }

		public bool ReadDiagramConfig(string file_name)
		{
			return true;
		}

		public bool WriteDiagramConfig(string file_name)
		{
			return true;
		}

		/// <summary>
		/// A missing file or value keeps the colour; a value that is no colour gives false.
		/// </summary>
		public bool ReadDiagramBackgroundColorSettings(string file_name)
		{
			try
			{
				string color = new IniFile(file_name).IniReadUniString(BG_COLOR_SECTION, P_COLOR, "");
				if (!String.IsNullOrEmpty(color))
				{
					DiagramBackgroundColor = (Color)ColorConverter.ConvertFromString(color);
				}
				return true;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2} - {3}",
					MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, file_name, ex.ToString());
				return false;
			}
		}

		public bool WriteDiagramBgColorSettings(string file_name)
		{
			return new IniFile(file_name).IniWriteUniString(BG_COLOR_SECTION, P_COLOR, DiagramBackgroundColor.ToString());
		}

		public void InvokeColorChangeEvent()
		{
			EventHandler handler = ColorChangeEvent;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
