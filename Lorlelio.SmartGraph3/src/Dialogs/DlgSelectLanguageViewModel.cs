using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// Offers the languages whose text files (Language\*.lng beside the program) exist; OK loads the
	/// chosen one through the language settings, which also store it.
	/// </summary>
	class DlgSelectLanguageViewModel
	{
		private readonly bool m_tell_about_restart;
		private readonly DlgSelectLanguage m_dlg;
		private readonly ILanguageSettings m_language_settings;

		/// <param name="tell_about_restart">true when chosen from the menu: the open windows keep their texts until the next start.</param>
		public DlgSelectLanguageViewModel(bool tell_about_restart, DlgSelectLanguage dlg, ILanguageSettings language_settings)
		{
			m_tell_about_restart = tell_about_restart;
			m_dlg = dlg;
			m_language_settings = language_settings;
			string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language");
			Languages = Directory.Exists(folder)
				? Directory.GetFiles(folder, "*.lng").Select(Path.GetFileNameWithoutExtension).OrderBy(name => name).ToList()
				: new List<string>();
			SelectedLanguage = language_settings.GetLanguage();
			if (!Languages.Contains(SelectedLanguage))
				Languages.Insert(0, SelectedLanguage);
			OkCommand = new RelayCommand(p => Ok(), p => !String.IsNullOrEmpty(SelectedLanguage));
		}

		public string Title { get { return TransLator.TransLate("DLG_SELECT_LANGUAGE", "<language>"); } }
		public string LabelCancel { get { return TransLator.TransLate("BUTTON_CANCEL", "<cancel>"); } }

		public List<string> Languages { get; private set; }

		public string SelectedLanguage { get; set; }

		public ICommand OkCommand { get; private set; }

		private void Ok()
		{
			m_language_settings.InitTranslator(SelectedLanguage);
			if (m_tell_about_restart)
				MessageBox.Show(m_dlg, TransLator.TransLate("MSG_LANGUAGE_AFTER_RESTART", "<the new language is shown completely after a restart of the program>"));
			m_dlg.DialogResult = true;
		}
	}
}
