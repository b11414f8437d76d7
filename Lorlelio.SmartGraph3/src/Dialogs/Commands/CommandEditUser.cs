/*
 * Opens the modal user edit dialog for one user. Execute builds a DlgEditUser owned by the parent
 * window and wraps the stored services, settings, user and device list in a DlgEditUserViewModel.
 * It binds that view model as the DataContext and blocks in ShowDialog until the dialog closes.
 * CanExecute returns true, so the command is always available.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.Dialogs.UserAccounts;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
	class CommandEditUser : ICommand
	{
		#region Variables

		private readonly IBackgroundServices m_background_services;
		private readonly IAppSettings m_app_settings;
		private readonly Window m_parent_window;
		private readonly ISG3User m_user;
		private readonly IEnumerable<IGuiDevice> m_device_list;

		#endregion

		#region Public Members

		#region Constructor

		public CommandEditUser(Window parent_window, IBackgroundServices background_services, IAppSettings app_settings, ISG3User user, IEnumerable<IGuiDevice> device_list)
		{
			m_background_services = background_services;
			m_app_settings = app_settings;
			m_parent_window = parent_window;
			m_user = user;
			m_device_list = device_list;
		}
		#endregion
		
		public void Execute(object parameter)
		{
			var dlg = new DlgEditUser(m_parent_window);
			var dlg_vm = new DlgEditUserViewModel(dlg,m_background_services,m_app_settings,m_user,m_device_list);
			dlg.DataContext = dlg_vm;
			// ShowDialog blocks until the view model's save command or the window itself closes
			// the dialog, and its result is discarded here.
			dlg.ShowDialog();
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public event EventHandler CanExecuteChanged;

		#endregion
	}
}
