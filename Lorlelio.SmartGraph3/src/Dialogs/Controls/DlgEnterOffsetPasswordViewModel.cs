using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// Confirms the right to change a user offset: with user management the logged-on user must be
	/// a device manager and enter his password; without it everyone has that right (as for every
	/// other role check), and the dialog only confirms.
	/// </summary>
	class DlgEnterOffsetPasswordViewModel : INotifyPropertyChanged
	{
		private readonly DlgEnterOffsetPassword m_dlg;
		private string m_error_message;

		public DlgEnterOffsetPasswordViewModel(DlgEnterOffsetPassword dlg)
		{
			m_dlg = dlg;
			OkCommand = new RelayCommand(p => Ok(p as PasswordBox));
		}

		public string Title { get { return TransLator.TransLate("DLG_ENTER_OFFSET_PASSWORD", "<change offset>"); } }
		public string LabelPassword { get { return TransLator.TransLate("LABEL_PASSWORD", "<Password>"); } }

		public string ErrorMessage
		{
			get { return m_error_message; }
			private set { m_error_message = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ErrorMessage")); }
		}

		public ICommand OkCommand { get; private set; }

		private void Ok(PasswordBox password_box)
		{
			IAppSettings app_settings = ((App)Application.Current).AppSettings;
			if (app_settings.UserManagementActive)
			{
				string password = password_box != null ? password_box.Password : "";
				if (!app_settings.UserIsDeviceManager
				    || new SG3PasswordHasher().VerifyHashedPassword(app_settings.CurrentUser.PasswordHash, password) != SG3UserErrorEnum.NoError)
				{
					ErrorMessage = TransLator.TransLate("MSG_PASSWORD_INVALID", "<wrong password or no right to change the offset>");
					return;
				}
			}
			m_dlg.DialogResult = true;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
