using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation
{
	/// <summary>
	/// The language is kept in section [Language] of the program's INI file (the system's UI
	/// language when it is not set there); its texts come from Language\&lt;language&gt;.lng in the
	/// program's folder.
	/// </summary>
	[Serializable]
	public class LangSettings : ILanguageSettings
	{
		private const string SECTION = "Language";
		private const string P_LANGUAGE = "Language";

		private readonly IProgramSettings m_program_settings;

		public LangSettings(IProgramSettings program_settings)
		{
			m_program_settings = program_settings;
		}

		public string GetLanguage()
		{
			return new IniFile(m_program_settings.IniFileName).IniReadUniString(SECTION, P_LANGUAGE,
				CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
		}

		/// <summary>
		/// A language other than the stored one is stored, so the next start uses it too.
		/// </summary>
		public void InitTranslator(string language)
		{
			try
			{
				string file_name = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language"), language + ".lng");

				TransLator.LoadLanguageFile(file_name);
				if (!String.Equals(GetLanguage(), language, StringComparison.OrdinalIgnoreCase))
				{
					new IniFile(m_program_settings.IniFileName).IniWriteUniString(SECTION, P_LANGUAGE, language);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): *** exception *** language {2} - {3}",
					MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, language, ex.ToString());
			}
		}
	}
}
