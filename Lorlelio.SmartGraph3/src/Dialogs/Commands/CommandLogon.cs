using System.Windows;
using System.Windows.Input;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.Dialogs.UserAccounts;
using System;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
    /// <summary>
    /// Presentes logon dialog
    /// </summary>
    public class CommandLogon : ICommand
    {
        /// <summary>
        /// Services for shutting down the operating system services.
        /// </summary>
        private readonly IBackgroundServices m_background_services;

        /// <summary>
        /// The user name and rights data.
        /// </summary>
        private readonly IAppSettings m_app_settings;

        /// <summary>
        /// The window "owning" this command
        /// </summary>
        private readonly Window m_parent_window;

        /// <summary>
        /// Constructor for logon dialog.
        /// </summary>
        /// <param name="parent_window">The window "owning" this command</param>
        /// <param name="background_services">Services for shutting down the operating system services.</param>
        /// <param name="app_settings">The user name and rights data.</param>
        public CommandLogon(Window parent_window, IBackgroundServices background_services, IAppSettings app_settings)
        {
            m_background_services = background_services;
            m_app_settings = app_settings;
            m_parent_window = parent_window;
        }

        /// <summary>
        /// Executes the logon dialog.
        /// </summary>
        /// <param name="parameter">argument of this function</param>
        public void Execute(object parameter)
        {
            DlgUserLogon user_logon_gui = new DlgUserLogon(m_parent_window);
            DlgUserLogonViewModel user_logon_data = new DlgUserLogonViewModel(user_logon_gui, m_background_services, m_app_settings);
            user_logon_gui.DataContext = user_logon_data;
            // Topmost keeps the logon dialog in front of the main window, which cannot be used
            // until a user is logged on.
            user_logon_gui.Topmost = true;
            user_logon_gui.Activate();
            // ShowDialog blocks until the dialog closes, so the checks below see the final logon
            // state.
            user_logon_gui.ShowDialog();
            // Logon counts as failed if the dialog was not confirmed, no user is set, or the user
            // id is Guid.Empty. A confirmed dialog alone is not enough.
            if (user_logon_gui.DialogResult != true || m_app_settings.CurrentUser == null || m_app_settings.CurrentUser.UserId.Equals(Guid.Empty))
            {
                // Background services are stopped before the WPF application shuts down. Execute
                // still returns normally afterwards.
                AppCntl.Instance.ShutDown();
                App.Current.Shutdown();
            }
        }

        /// <summary>
        /// The logon dialog can always be shown.
        /// </summary>
        /// <param name="parameter">argument of this function</param>
        /// <returns>
        /// always true
        /// </returns>
        public bool CanExecute(object parameter)
        {
            // No rights are checked, because logon must be possible before any user is known.
            return true;
        }

        /// <summary>
        /// Can be used to notify about state changes that affect whether or not the command should be executed.
        /// </summary>
        public event EventHandler CanExecuteChanged;
    }
}
