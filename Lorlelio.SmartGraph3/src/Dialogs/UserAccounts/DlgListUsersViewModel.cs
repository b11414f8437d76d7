/*
 * Keeps Users as a copy of the user manager's list for the current client. The list is re-read
 * after each add, edit or delete, so the view shows the manager's state. The commands take their
 * user from the command parameter. Edit and delete are disabled unless the parameter is a user,
 * and delete is also disabled for the user logged in now. Switching the logon off resets the
 * current user and the client's user id, then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.Dialogs.Commands;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.UserAccounts
{
	/// <summary>
	/// Lists the users of the user manager; adding and editing go through CommandEditUser, deleting
	/// and switching the user authorization off through the user manager.
	/// </summary>
	class DlgListUsersViewModel
	{
		private readonly DlgListUsers m_dlg;
		private readonly IBackgroundServices m_background_services;
		private readonly IAppSettings m_app_settings;
		private readonly IEnumerable<IGuiDevice> m_device_list;

		public DlgListUsersViewModel(DlgListUsers dlg, IBackgroundServices background_services, IAppSettings app_settings, IEnumerable<IGuiDevice> device_list)
		{
			m_dlg = dlg;
			m_background_services = background_services;
			m_app_settings = app_settings;
			m_device_list = device_list;
			Users = new ObservableCollection<ISG3User>();
			AddUserCommand = new RelayCommand(p => EditUser(null));
			// The parameter is the user to edit; null or any other object disables the command.
			EditUserCommand = new RelayCommand(p => EditUser((ISG3User)p), p => p is ISG3User);
			// The comparison is by UserId, so the logged-in user cannot delete their own account
			// from this list.
			DeleteUserCommand = new RelayCommand(p => DeleteUser((ISG3User)p), p => p is ISG3User && !((ISG3User)p).UserId.Equals(m_app_settings.CurrentUser.UserId));
			DisableUserAuthenticationCommand = new RelayCommand(p => DisableUserAuthentication());
			// Called last, after Users has been created, so the list is filled when the view binds
			// to it.
			ReadUsers();
		}

		public string Title { get { return TransLator.TransLate("DLG_USER_LIST", "<users>"); } }
		public string LabelName { get { return TransLator.TransLate("LABEL_USER_NAME", "<Name>"); } }
		public string LabelRole { get { return TransLator.TransLate("LABEL_ROLE", "<Role>"); } }
		public string LabelAdd { get { return TransLator.TransLate("BUTTON_ADD", "<add>"); } }
		public string LabelEdit { get { return TransLator.TransLate("BUTTON_EDIT", "<edit>"); } }
		public string LabelDelete { get { return TransLator.TransLate("BUTTON_DELETE", "<delete>"); } }
		public string LabelDisable { get { return TransLator.TransLate("BUTTON_DISABLE_USER_AUTHENTICATION", "<switch off user logon>"); } }
		public string LabelClose { get { return TransLator.TransLate("BUTTON_CLOSE", "<close>"); } }

		public ObservableCollection<ISG3User> Users { get; private set; }

		public ICommand AddUserCommand { get; private set; }
		public ICommand EditUserCommand { get; private set; }
		public ICommand DeleteUserCommand { get; private set; }
		public ICommand DisableUserAuthenticationCommand { get; private set; }

		private void ReadUsers()
		{
			// The same collection is cleared and refilled, so the bound list stays in place and
			// raises a change event for each item. A null list from the manager leaves it empty.
			Users.Clear();
			ISG3UserDictionary users = m_background_services.UserManager.GetUserList(m_app_settings.Client);
			if (users != null)
				foreach (ISG3User user in users)
					Users.Add(user);
		}

		private void EditUser(ISG3User user)
		{
			// After Execute returns, the list is re-read whatever the outcome, so additions and
			// edits appear.
			new CommandEditUser(m_dlg, m_background_services, m_app_settings, user, m_device_list).Execute(null);
			ReadUsers();
		}

		private void DeleteUser(ISG3User user)
		{
			try
			{
				// Answering anything but Yes leaves the user and the list unchanged.
				if (MessageBox.Show(m_dlg, TransLator.TransLate("DLG_CONFIRM_DELETE_USER", "<really delete user>") + " " + user.UserName + "?",
				                    TransLator.TransLate("MSGBOX_CAPTION_INFO", "<information>"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
					return;
				// The user manager writes the UserDeleted protocol entry itself.
				m_background_services.UserManager.DeleteUser(m_app_settings.Client, user);
				ReadUsers();
			}
			catch (Exception ex)
			{
				// Failures are only logged, and the list is not re-read in that case.
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
			}
		}

		/// <summary>
		/// Switches the user logon off; the client then runs without a user, as at start without
		/// user authorization.
		/// </summary>
		private void DisableUserAuthentication()
		{
			if (MessageBox.Show(m_dlg, TransLator.TransLate("MSG_DISABLE_USER_AUTHENTICATION", "<switch off user authentication?>"),
			                    TransLator.TransLate("MSGBOX_CAPTION_INFO", "<information>"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
				return;
			// Only a NoError result resets the session. Any other result keeps the current user
			// and leaves the dialog open.
			if (m_background_services.UserManager.DisableUserAuthentication(m_app_settings.Client) == SG3UserErrorEnum.NoError)
			{
				// The settings' user and the client's user id are reset together; the delete check
				// above compares against CurrentUser.UserId.
				m_app_settings.CurrentUser = new SG3User();
				m_app_settings.Client.UserId = Guid.Empty;
				// The dialog closes instead of re-reading the list.
				m_dlg.Close();
			}
		}
	}
}
