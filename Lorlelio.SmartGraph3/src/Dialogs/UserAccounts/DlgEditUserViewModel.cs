/*
 * Backs the user edit dialog, exposing one user's name, email, role and device restriction to
 * bindings and saving them through the user manager. The constructor fills the role list and
 * creates the save and device-assignment commands. SetUser then decides whether the user is new,
 * and EnableFields decides which inputs are editable. CommandSetUser validates the password and
 * name, writes the password hash into the user and calls SaveUser, which adds or updates the user,
 * records a protocol event and closes the dialog with the save result. CommandAssignDevices opens
 * a nested dialog on the same user and saves without closing when that dialog reports a change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.UserAccounts
{
    class DlgEditUserViewModel : INotifyPropertyChanged
	{
		#region Variables
		
		private ISG3User m_user;
		private readonly IBackgroundServices m_background_services;
		private readonly DlgEditUser m_dlg;
		private readonly IAppSettings m_app_settings;
		private readonly IEnumerable<IGuiDevice> m_device_list;
		private bool m_user_auth_enabled;
		private bool m_is_new_user;
		private ObservableCollection<SG3UserRole> m_user_roles;
		private bool m_user_role_enabled;
		private bool m_user_name_enabled;
		private string m_error_message;

		#endregion

		#region Public Interface

		/// <summary>
		/// Services and settings must be stored before SetUser runs, since it queries the user
		/// manager and the current user. FillUserRoles also runs before it, so UserRoleList is
		/// filled when the full property refresh fires.
		/// </summary>
		public DlgEditUserViewModel(DlgEditUser dlg, IBackgroundServices background_services, IAppSettings app_settings, ISG3User user, IEnumerable<IGuiDevice> device_list)
		{
			m_dlg = dlg;
			m_background_services = background_services;
			m_app_settings = app_settings;
			m_device_list = device_list;
			
			FillUserRoles();

			SetUserCommand = new CommandSetUser(this, background_services, app_settings);
			AssignDevicesCommand = new CommandAssignDevices(this, device_list);
			
			SetUser(user);
		}
		/// <summary>
		/// CommandSetUser calls this with the hashed password. It changes only the in-memory user,
		/// which reaches the store on the next SaveUser.
		/// </summary>
		public void SetHashedPassword(string hashed_password)
		{
			if (m_user == null)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): m_user is null !?!?");
				throw new ArgumentNullException();
			}
			m_user.PasswordHash = hashed_password;
		}
		/// <summary>
		/// Adds or updates depending on IsNewUser, which is fixed when SetUser runs. A failed save
		/// shows a message but still closes the dialog when close_window is set, with DialogResult
		/// false. A successful save logs a UserAdded or UserChanged protocol event carrying the
		/// user name and the role description.
		/// </summary>
		public void SaveUser(bool close_window)
		{
			if (m_user == null)
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): m_user is null !?!?");
				throw new ArgumentNullException();
			}
			SG3UserErrorEnum error;
			if (IsNewUser)
			{
				error = m_background_services.UserManager.AddUser(m_app_settings.Client, m_user);
			}
			else
			{
				error = m_background_services.UserManager.UpdateUser(m_app_settings.Client, m_user);
			}
			var success = error == SG3UserErrorEnum.NoError;
			if (!success)
			{
				MessageBox.Show(m_dlg, TransLator.TransLate("MSG_ERROR_SAVING_USER","Error saving user information. Please check log files"));
			}
			else
			{
				if (IsNewUser)
				{
					m_background_services.ProtocolManager.AddEvent(m_app_settings.Client, false, ElementTypeEnum.User, m_user.UserId, EventTypeEnum.UserAdded,SG3ErrorCodeEnum.NoError,m_user.UserName,(new SG3UserRole(m_user.UserRole)).Description, false, true);
				}
				else
				{
					m_background_services.ProtocolManager.AddEvent(m_app_settings.Client, false, ElementTypeEnum.User, m_user.UserId, EventTypeEnum.UserChanged,SG3ErrorCodeEnum.NoError,m_user.UserName,(new SG3UserRole(m_user.UserRole)).Description, false, true);
				}
			}
			if (close_window)
			{
				// Setting DialogResult throws InvalidOperationException when the window was not
				// opened with ShowDialog; the exception is only logged here.
				try
				{
					m_dlg.DialogResult = success;
					m_dlg.Close();
				}
				catch (Exception ex)
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", ex.ToString());
				}
			}
		}
		#region Commands (Buttons)
		public bool IsNewUser
		{
			get { return m_is_new_user; }
		}
		public ICommand SetUserCommand { get; set; }
		public ICommand AssignDevicesCommand { get; set; }
		#endregion

		#endregion

		#region Helper Functions

		/// <summary>
		/// Handles three cases: no logged-on user, no user passed in, or an existing user to look
		/// up. With no logged-on user and authorization disabled, even a passed-in user gets a
		/// fresh Guid, the name Administrator and the Administrator role, so SaveUser will call
		/// AddUser for it.
		/// </summary>
		void SetUser(ISG3User user)
		{
			m_user_auth_enabled = m_background_services.UserManager.GetUserAuthorizationEnabled(m_app_settings.Client);
			
			if (m_app_settings.CurrentUser == null || m_app_settings.CurrentUser.UserId.Equals(Guid.Empty))
			{
				// This path returns before m_user is set, so SaveUser and SetHashedPassword would
				// throw ArgumentNullException if they were reached.
				if (m_user_auth_enabled)
				{
					ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): no user logged on but user auth is enabled !?!");
					MessageBox.Show(m_dlg,TransLator.TransLate("USER_AUTH_INTERNAL_ERROR","internal error in user authentication. Please check log files"));
					// The window is not shown yet (DialogResult would throw): it closes itself once loaded.
					m_dlg.Loaded += (sender, e) => m_dlg.DialogResult = false;
					return;
				}
				if (user == null)
				{
					user = new SG3User();
				}
				user.UserId = Guid.NewGuid();
				user.UserName = "Administrator";
				user.UserRole = SG3UserRoleTypeEnum.Administrator;
				m_is_new_user = true;
			}
			else if (user == null)
			{
				// When a logged-on user creates an account, it starts with a new Guid and the
				// DataViewer role.
				user = new SG3User();
				user.UserId = Guid.NewGuid();
				user.UserRole = SG3UserRoleTypeEnum.DataViewer;
				m_is_new_user = true;
			}
			else
			{
				// A passed-in user counts as new when the store has no user with its Id, so an
				// object whose Id is not yet stored will be added rather than updated.
				var user_found = m_background_services.UserManager.GetUserById(m_app_settings.Client, user.UserId);
				m_is_new_user = user_found == null;
			}
			m_user = user;
			// A null property name tells bindings that every property changed, so all fields bound
			// to the new m_user refresh at once.
			NotifyPropertyChanged(null);
			EnableFields();
		}
		/// <summary>
		/// With authorization disabled, only the name is editable. Otherwise CurrentUser is
		/// non-null here, because SetUser returned early when it was missing. An administrator may
		/// change any role except their own and may name only new users; other roles can edit
		/// neither field.
		/// </summary>
		void EnableFields()
		{
			if (!m_user_auth_enabled)
			{
				UserRoleEnabled = false;
				UserNameEnabled = true;
				return;
			}
			if (m_app_settings.CurrentUser.UserRole.Equals(SG3UserRoleTypeEnum.Administrator))
			{
				UserRoleEnabled = !m_user.UserId.Equals(m_app_settings.CurrentUser.UserId);
				UserNameEnabled = m_is_new_user;
			}
			else
			{
				UserRoleEnabled = false;
				UserNameEnabled = false;
			}
		}

		void FillUserRoles()
		{
			m_user_roles = new ObservableCollection<SG3UserRole>();
			m_user_roles.Add(new SG3UserRole(SG3UserRoleTypeEnum.DataViewer));
			m_user_roles.Add(new SG3UserRole(SG3UserRoleTypeEnum.DeviceManager));
			m_user_roles.Add(new SG3UserRole(SG3UserRoleTypeEnum.Administrator));

		}
		public ObservableCollection<SG3UserRole> UserRoleList
		{
			get { return m_user_roles; }
		}
		public SG3UserRoleTypeEnum UserRole
		{
			get
			{
				return m_user.UserRole;
			}
			set
			{
				m_user.UserRole = value;
				NotifyPropertyChanged("UserRole");
			}
		}
		public bool UserRoleEnabled
		{
			get { return m_user_role_enabled; }
			set
			{
				m_user_role_enabled = value;
				NotifyPropertyChanged("UserRoleEnabled");
			}
		}
		public string LabelRole
		{
			get
			{
				return TransLator.TransLate("LABEL_ROLE", "<Role>");
			}
		}
		public Guid UserId
		{
			get { return m_user.UserId; }
		}
		public string UserIdString
		{
			get { return m_user.UserId.ToString(); }
		}
		public string UserName
		{
			get { return m_user.UserName; }
			set
			{
				m_user.UserName = value;
				NotifyPropertyChanged("UserName");
			}
		}
		public string LabelName
		{
			get
			{
				return TransLator.TransLate("LABEL_USER_NAME", "<Name>");
			}
		}
		public bool UserNameEnabled
		{
			get { return m_user_name_enabled; }
			set
			{
				m_user_name_enabled = value;
				NotifyPropertyChanged("UserNameEnabled");
			}
		}
		public string Email
		{
			get { return m_user.Email; }
			set
			{
				m_user.Email = value;
				NotifyPropertyChanged("Email");
			}
		}
		public string LabelEmail
		{
			get
			{
				return TransLator.TransLate("LABEL_EMAIL", "<Email>");
			}
		}
		public string LabelPassword
		{
			get { return TransLator.TransLate("LABEL_PASSWORD", "<Password>"); }
		}
		public string ErrorMessage
		{
			get
			{
				return m_error_message;
			}
			set
			{
				// Null or empty values are ignored, so CommandSetUser's reset to an empty string
				// leaves the previous message stored. Each non-empty value is shown at once in a
				// message box owned by the dialog.
				if(string.IsNullOrEmpty(value)) return;
				
				m_error_message = value;
				MessageBox.Show(m_dlg, value);
			}
		}
		public string LabelRestrictDevices
		{
			get
			{
				return TransLator.TransLate("LABEL_RESTRICT_DEVICES", "<Restrict Devices>");
			}
		}
		public bool RestrictDevices
		{
			get
			{
				return m_user.DeviceAssignmentActive;
			}
			set
			{
				m_user.DeviceAssignmentActive = value;
				NotifyPropertyChanged("RestrictDevices");
			}
		}
		public Visibility RestrictDevicesVisible
		{
			get
			{
				// The device restriction row is shown only to administrators and only when a
				// device list was supplied. RestrictDevicesRowHeight applies the same rule, giving
				// 40 or 0.
				if (!m_app_settings.CurrentUser.UserRole.Equals(SG3UserRoleTypeEnum.Administrator) || m_device_list == null)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}
		public int RestrictDevicesRowHeight
		{
			get
			{
				if (!m_app_settings.CurrentUser.UserRole.Equals(SG3UserRoleTypeEnum.Administrator) || m_device_list == null)
				{
					return 0;
				}
				return 40;
			}
		}
		public string LabelAssignDevices
		{
			get { return TransLator.TransLate("LABEL_ASSIGN_DEVICES", "<assign devices>"); }
		}
		#endregion

		#region Command class

		public class CommandSetUser : ICommand
		{
			#region Variables

			private readonly IBackgroundServices m_background_services;
			private readonly DlgEditUserViewModel m_dlg_vm;
			private readonly IAppSettings m_app_settings;

			private ISmartGraphUserManager UserManager { get { return m_background_services.UserManager; } }

			#endregion

			#region Public Members

			#region Constructor

			public CommandSetUser(DlgEditUserViewModel dlg_vm, IBackgroundServices background_services, IAppSettings app_settings)
			{
				m_dlg_vm = dlg_vm;
				m_background_services = background_services;
				m_app_settings = app_settings;
			}
			#endregion

			/// <summary>
			/// Checks run in a fixed order and stop at the first failure, which is shown via
			/// ErrorMessage: password presence for new users, password length, user name presence,
			/// then name uniqueness for new users.
			/// </summary>
			public void Execute(object parameter)
			{
				m_dlg_vm.ErrorMessage = "";

				var password = "";
				// The password is read from the PasswordBox passed as the command parameter; any
				// other parameter leaves it empty.
				if (parameter is PasswordBox)
					password = ((PasswordBox)parameter).Password;

				if (m_dlg_vm.IsNewUser && string.IsNullOrEmpty(password))
				{
					m_dlg_vm.ErrorMessage = TransLator.TransLate("MSG_PLEASE_ENTER_PASSWORD","please enter a password");
					return;
				}
				// An existing user with an empty password keeps the stored hash, while a non-empty
				// password replaces it. For example, "abcd" has length 4 and is rejected, while
				// "abcde" passes.
				if (m_dlg_vm.IsNewUser  || !string.IsNullOrEmpty(password))
				{
					if (password.Length < 5)
					{
						m_dlg_vm.ErrorMessage = TransLator.TransLate("MSG_PASSWORD_MINIMUM_LENGTH","minimum password length is 5 characters");
						return;
					}

					ISG3PasswordHasher hasher = new SG3PasswordHasher();
					
					// The hash is written into the user before the name checks, so it stays on the
					// object even if a later check returns.
					m_dlg_vm.SetHashedPassword(hasher.HashPassword(password));
				}
				
				if (string.IsNullOrEmpty(m_dlg_vm.UserName))
				{
					m_dlg_vm.ErrorMessage = TransLator.TransLate("MSG_PLEASE_ENTER_USER_NAME","please enter a user name");
					return;
				}
				if (m_dlg_vm.IsNewUser)
				{
					var  user_found = UserManager.GetUserByName(m_app_settings.Client, m_dlg_vm.UserName);
					if (user_found != null)
					{
						// A name match with the same Id is the user being edited, so it does not
						// count as a conflict.
						if (!user_found.UserId.Equals(m_dlg_vm.UserId))
						{
							m_dlg_vm.ErrorMessage = TransLator.TransLate("MSG_USER_NAME_ALREADY_CONFIGURED","a user with this name is already configured");
							return;
						}
					}
				}
				
				m_dlg_vm.SaveUser(true);
			}

			public bool CanExecute(object parameter)
			{
				return true;
			}

			public event EventHandler CanExecuteChanged;

			#endregion
		}
		public class CommandAssignDevices : ICommand
		{
			#region Variables

			private readonly DlgEditUserViewModel m_dlg_vm;
			private readonly IEnumerable<IGuiDevice> m_device_list;

			#endregion

			#region Public Members

			#region Constructor

			public CommandAssignDevices(DlgEditUserViewModel dlg_vm, IEnumerable<IGuiDevice> device_list)
			{
				m_dlg_vm = dlg_vm;
				m_device_list = device_list;
			}
			#endregion

			/// <summary>
			/// The nested dialog is owned by the edit dialog and receives its user and the device
			/// list. If it reports a change, SaveUser(false) stores the user at once without
			/// closing the edit dialog, so that change is kept even if the edit dialog is later
			/// closed without saving.
			/// </summary>
			public void Execute(object parameter)
			{
				var dlg_assign = new DlgEditAssignedDevices(m_dlg_vm.m_dlg);
				var dlg_assign_vm = new DlgEditAssignedDevicesViewModel(m_dlg_vm.m_user,m_device_list,dlg_assign);
				dlg_assign.DataContext = dlg_assign_vm;
				dlg_assign.ShowDialog();
				if (dlg_assign_vm.ConfigChanged)
				{
					m_dlg_vm.SaveUser(false);
				}
			}

			public bool CanExecute(object parameter)
			{
				// Assignment is disabled when no device list was supplied, which matches the
				// hidden restriction row.
				return m_device_list != null;
			}

			public event EventHandler CanExecuteChanged;

			#endregion
		}
		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raising the event only when there are subscribers avoids a NullReferenceException on a
		/// null delegate.
		/// </summary>
		void NotifyPropertyChanged(string property_name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property_name));
			}
		}

		#endregion
	}
}
