/*
 * Backs the logon dialog: the view binds its labels, the user name and the error text to this
 * object and runs LogonCommand with the PasswordBox as parameter. Logon looks the name up for the
 * current client and checks the password against the stored hash. On success it records the user
 * in the app settings, writes a UserLoggedOn protocol event and closes the dialog through
 * DialogResult. On failure it only sets ErrorMessage, which reaches the view through
 * PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.User.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.UserAccounts
{
	/// <summary>
	/// Logs a user on: the name is looked up in the user manager and the password checked against
	/// the stored hash; on success the user becomes the current user of the client.
	/// </summary>
	class DlgUserLogonViewModel : INotifyPropertyChanged
	{
		private readonly DlgUserLogon m_dlg;
		private readonly IBackgroundServices m_background_services;
		private readonly IAppSettings m_app_settings;
		private string m_error_message;

		public DlgUserLogonViewModel(DlgUserLogon dlg, IBackgroundServices background_services, IAppSettings app_settings)
		{
			m_dlg = dlg;
			m_background_services = background_services;
			m_app_settings = app_settings;
			// The command parameter is cast to PasswordBox; anything else becomes null and is then
			// treated as an empty password.
			LogonCommand = new RelayCommand(p => Logon(p as PasswordBox));
		}

		public string Title { get { return TransLator.TransLate("DLG_USER_LOGON", "<logon>"); } }
		public string LabelName { get { return TransLator.TransLate("LABEL_USER_NAME", "<Name>"); } }
		public string LabelPassword { get { return TransLator.TransLate("LABEL_PASSWORD", "<Password>"); } }
		public string LabelOk { get { return TransLator.TransLate("BUTTON_OK", "<ok>"); } }
		public string LabelCancel { get { return TransLator.TransLate("BUTTON_CANCEL", "<cancel>"); } }

		public string UserName { get; set; }

		public string ErrorMessage
		{
			get { return m_error_message; }
			// Only this setter raises PropertyChanged, so the view shows a new error text as soon
			// as Logon sets it.
			private set { m_error_message = value; NotifyPropertyChanged("ErrorMessage"); }
		}

		public ICommand LogonCommand { get; private set; }

		private void Logon(PasswordBox password_box)
		{
			try
			{
				// The password is read straight from the PasswordBox, whose Password property is
				// not a bindable dependency property; that is why the box itself is the command
				// parameter.
				string password = password_box != null ? password_box.Password : "";
				ISG3User user = String.IsNullOrEmpty(UserName) ? null : m_background_services.UserManager.GetUserByName(m_app_settings.Client, UserName);
				// An empty name, an unknown name and a wrong password all lead to the same
				// message, so the message does not tell which one failed.
				if (user == null || new SG3PasswordHasher().VerifyHashedPassword(user.PasswordHash, password) != SG3UserErrorEnum.NoError)
				{
					ErrorMessage = TransLator.TransLate("MSG_LOGON_FAILED", "<unknown user or wrong password>");
					return;
				}
				m_app_settings.CurrentUser = user;
				m_app_settings.Client.UserId = user.UserId;
				m_background_services.ProtocolManager.AddEvent(m_app_settings.Client, false, ElementTypeEnum.User, user.UserId, EventTypeEnum.UserLoggedOn,
				                                               SG3ErrorCodeEnum.NoError, user.UserName, "", false, true);
				// Setting DialogResult closes the modal dialog and returns true to the caller of
				// ShowDialog; a failed attempt leaves it open for another try.
				m_dlg.DialogResult = true;
			}
			catch (Exception ex)
			{
				// Any exception is logged with class and method name and its message is shown in
				// the dialog, which stays open.
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				ErrorMessage = ex.Message;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string property_name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property_name));
		}
	}
}
