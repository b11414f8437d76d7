/*
 * Runs the GUI's user-administration command. Execute asks the background user manager whether
 * user authorization is on for this client. If it is off, the user is offered the chance to switch
 * it on; this creates a user through CommandEditUser and then makes the administrator found in the
 * returned list the current user of the shared app settings. If it is on, an administrator gets
 * the user list dialog and anyone else the edit dialog for their own account. Exceptions inside
 * each of the three dialog paths are caught and logged, and during activation they also turn
 * authorization back off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.Dialogs.UserAccounts;

using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;

using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.GUI.Model;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
    /// <summary>
    /// Holds only what the constructor receives. The app settings instance is shared by reference,
    /// so setting its CurrentUser here changes the user seen by every holder of the same
    /// IAppSettings.
    /// </summary>
    class CommandUserAdmin : ICommand
    {
        #region private members

        private readonly IBackgroundServices m_background_services;
        private readonly IAppSettings m_app_settings;
        private readonly Window m_parent_window;
        /// <summary>
        /// Used only to pass on to the user-list view model for administrators.
        /// </summary>
        private readonly IEnumerable<IGuiDevice> m_device_list;

        #endregion

        #region constructor

        public CommandUserAdmin( Window parent_window, IBackgroundServices background_services, IAppSettings app_settings, 
                                 IEnumerable<IGuiDevice> device_list)
        {
            m_background_services = background_services;
            m_app_settings = app_settings;
            m_parent_window = parent_window;
            m_device_list = device_list;
        }

        #endregion

        #region public methods

        public void Execute(object parameter)
        {
            IIPCSmartGraphUserManager user_manager = m_background_services.UserManager;

            // The enabled state is queried from the service on every run rather than taken from
            // the app settings. When authorization is on but CurrentUser is null, nothing happens.
            if( user_manager.GetUserAuthorizationEnabled(m_app_settings.Client) == false)
            {
                ActivateUserAuth();
            }
            else
            {
                if(m_app_settings.CurrentUser != null)
                {
                    if (m_app_settings.CurrentUser.UserRole.Equals(SG3UserRoleTypeEnum.Administrator))
                    {
                        /// Administration of IW admin functions
                        AdminUsers();
                    }
                    else
                    {
                        /// Change password
                        ChangePassword();
                    }
                }
            }
        }

        #endregion

        #region private methods

        private void ActivateUserAuth()
        {
            try
            {
                string msg = TransLator.TransLate("MSG_ACTIVATE_USER_ATHENTICATION", "<activate user authentication?>");
                string title = Lorlelio.Tools.Translator.TransLator.TransLate("MSGBOX_CAPTION_INFO", "Information");

                if (MessageBox.Show(m_parent_window, msg, title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    // The edit command gets no user passed in. The code that follows expects the
                    // service to list at least one administrator afterwards.
                    ICommand cmd = new CommandEditUser(m_parent_window, m_background_services, m_app_settings, null, null);
                    cmd.Execute(null);

                    IIPCSmartGraphUserManager user_manager = m_background_services.UserManager;

                    user_manager.GetUserAuthorizationEnabled(m_app_settings.Client);

                    // Zero users is treated as an internal error and authorization is disabled
                    // again. More than one user is only logged, and the search continues.
                    ISG3UserDictionary user_dict = user_manager.GetUserList(m_app_settings.Client);

                    if (user_dict.Count == 0)
                    {
                        ErrorLog.WriteLog("{0}.{1}(): no user in list after initializing user management ?",
                                          System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                          System.Reflection.MethodBase.GetCurrentMethod().Name);

                        MessageBox.Show(m_parent_window, TransLator.TransLate("USER_AUTH_INTERNAL_ERROR", "internal error in user authentication. Please check log files"));
                        user_manager.DisableUserAuthentication(m_app_settings.Client);
                    }
                    else
                    {
                        if (user_dict.Count > 1)
                        {
                            ErrorLog.WriteLog("{0}.{1}(): more than 1 ({2}) users in list after initializing !?",
                                              System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                              System.Reflection.MethodBase.GetCurrentMethod().Name,
                                              user_dict.Count);
                        }

                        bool found = false;

                        // The first user with the Administrator role wins. Storing its id in both
                        // CurrentUser and Client.UserId makes UserManagementActive true, so from
                        // then on permission checks go by role.
                        foreach (ISG3User user in user_dict)
                        {
                            if (user.UserRole.Equals(SG3UserRoleTypeEnum.Administrator))
                            {
                                m_app_settings.CurrentUser = user;
                                m_app_settings.Client.UserId = user.UserId;
                                found = true;
                                break;
                            }
                        }

                        // If users exist but none is an administrator, the same error message is
                        // shown and authorization is disabled again.
                        if (!found)
                        {
                            ErrorLog.WriteLog("{0}.{1}(): {2} users in list after initializing - but no admin user found !?",
                                              System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                              System.Reflection.MethodBase.GetCurrentMethod().Name,
                                              user_dict.Count);

                            MessageBox.Show(m_parent_window, TransLator.TransLate("USER_AUTH_INTERNAL_ERROR", "internal error in user authentication. Please check log files"));
                            user_manager.DisableUserAuthentication(m_app_settings.Client);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception after the question, including one from the edit command, leads to
                // the same error message and disables authorization. An exception from that
                // disable call itself is not caught here.
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                ex.ToString());

                MessageBox.Show(m_parent_window, TransLator.TransLate("USER_AUTH_INTERNAL_ERROR", "internal error in user authentication. Please check log files"));
                IIPCSmartGraphUserManager user_manager = m_background_services.UserManager;
                user_manager.DisableUserAuthentication(m_app_settings.Client);
            }
        }

        private void ChangePassword()
        {
            try
            {
                // Passing the current user opens the edit command for that account. Errors are
                // only logged, and the user sees no message.
                ICommand cmd = new CommandEditUser(m_parent_window, m_background_services, m_app_settings, m_app_settings.CurrentUser, null);
                cmd.Execute(null);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                ex.ToString());
            }
        }

        private void AdminUsers()
        {
            try
            {
                // The dialog is owned by the parent window. Its view model gets the dialog itself
                // plus the services, settings and device list, and ShowDialog blocks until the
                // dialog closes.
                DlgListUsers dlg = new DlgListUsers(m_parent_window);
                DlgListUsersViewModel vm = new DlgListUsersViewModel(dlg, m_background_services, m_app_settings, m_device_list);
                dlg.DataContext = vm;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): *** exception *** {2}",
                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType,
                                System.Reflection.MethodBase.GetCurrentMethod().Name,
                                ex.ToString());
            }
        }

        #endregion

        #region ICommand Members

        /// <summary>
        /// The command is always enabled; Execute decides which dialog to show.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        #endregion
    }
}
