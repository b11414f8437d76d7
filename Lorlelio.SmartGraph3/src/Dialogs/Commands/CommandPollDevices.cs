/*
 * Shows the manual device poll dialog modally to a device manager user. Execute creates the window
 * with the parent as owner. It hands the view model both windows plus the dialog manager,
 * background services and app settings. After ShowDialog returns, the view model is disposed, so
 * it is released once the dialog has closed. Exceptions from building or showing the dialog are
 * logged and not rethrown.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model;
using Lorlelio.Tools.Logging;


namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
	/// <summary>
	/// Shows the dialog for manually polling devices
	/// </summary>
	class CommandPollDevices : ICommand
	{
		private readonly Window					m_parent_window;
		private readonly IDialogManager			m_dialog_manager;
		private readonly IBackgroundServices	m_background_services;
		private readonly IAppSettings			m_app_settings;

		public CommandPollDevices(
			Window parent_window,
			IDialogManager dialog_manager,
			IBackgroundServices background_services,
			IAppSettings app_settings
		)
		{
			m_parent_window			= parent_window;
			m_dialog_manager		= dialog_manager;
			m_background_services	= background_services;
			m_app_settings			= app_settings;
		}

		public void Execute( object parameter )
		{
			try
			{
				DlgManualPollDevices window = new DlgManualPollDevices( m_parent_window );
				// Unlike most other dialogs here, the view model receives the dialog window itself
				// as well as the parent window.
				DlgManualPollDevicesViewModel view_model = new DlgManualPollDevicesViewModel(
					m_parent_window,
					window,
					m_dialog_manager,
					m_background_services,
					m_app_settings
				);
				window.DataContext = view_model;
				window.ShowDialog();
				// This runs only after ShowDialog returns, because ShowDialog blocks until the
				// window closes. The view model is not used after this point.
				view_model.Dispose();
			}
			catch( Exception exception )
			{
				ErrorLog.WriteLog(
					"{0}.{1}(): exception {2}",
					MethodBase.GetCurrentMethod().DeclaringType,
					MethodBase.GetCurrentMethod().Name,
					exception.ToString()
				);
			}
		}

		public bool CanExecute( object parameter )
		{
			// The parameter is ignored; only the user's device manager flag decides.
			return m_app_settings.UserIsDeviceManager;
		}

		public event EventHandler CanExecuteChanged;
	} // end of class CommandPollDevices
} // end of namespace Lorlelio.SmartGraph3.Dialogs.Commands
