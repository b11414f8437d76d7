/*
 * Hands the dialog manager the job of showing the device status dialog for the current client. The
 * parameter is ignored and the command is always enabled, unlike the device commands that need a
 * device manager user.
 */
using System;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model;


namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
	internal class CommandShowDeviceStatus : ICommand
    {
		private IDialogManager DialogManager { get; set; }
	    private readonly IAppSettings			m_app_settings;

		public CommandShowDeviceStatus(
			IDialogManager dialog_manager,
		    IAppSettings app_settings
		)
		{
			DialogManager = dialog_manager;
		    m_app_settings = app_settings;
	    }

		public void Execute( object parameter )
		{
			// The dialog manager decides how the dialog is shown; this class only passes the
			// client and a true flag.
			DialogManager.ShowDeviceStatusDlg( m_app_settings.Client, true );
		}

		public bool CanExecute( object parameter )
		{
			return true;
		}

		public event EventHandler CanExecuteChanged;
	} // end of class CommandShowDeviceStatus
} // end of namespace Lorlelio.SmartGraph3.Dialogs.Commands
