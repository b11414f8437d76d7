/*
 * Opens the language selection dialog modally, with the parent window as owner and bound to the
 * language settings passed in at construction. It ignores its parameter and is always enabled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;


namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
	internal class CommandSelectLanguage : ICommand
	{
		private readonly Window						 m_parent_window;
        private readonly ILanguageSettings m_language_settings;

		public CommandSelectLanguage( Window parent_window,
            ILanguageSettings language_settings )
		{
            m_parent_window = parent_window;
            m_language_settings = language_settings;
		}

		public void Execute( object parameter )
		{
			DlgSelectLanguage window = new DlgSelectLanguage( m_parent_window );
				
			// A fresh window and view model are created on each run, so no dialog state carries
			// over between calls.
			DlgSelectLanguageViewModel view_model = new DlgSelectLanguageViewModel(
				true,
				window,
			    m_language_settings
			);
			window.DataContext = view_model;
			window.ShowDialog();
		}

		public bool CanExecute( object parameter )
		{
			return true ;
		}

		public event EventHandler CanExecuteChanged;
	} // end of class CommandSelectLanguage
} // end of namespace Lorlelio.SmartGraph3.Dialogs.Commands
