/*
 * Opens the modal license-upgrade dialog for the device passed as the parameter. When the dialog
 * closes with a true result and its view model reports a valid license, the device's configuration
 * changes are written through the device manager for the app's client. The command is always
 * enabled. A parameter that is not a device is logged.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
    internal class CommandUpgradeLicense : ICommand
    {

        #region private data

        readonly Window m_parent_window;

        readonly IBackgroundServices m_background_services;

        readonly IAppSettings m_app_settings;

        #endregion /* private data */

        /// <summary>
        /// Resolved through the background services on each access.
        /// </summary>
        IDeviceManager DeviceManager
        {
            get { return m_background_services.DeviceManager; }
        }

        public CommandUpgradeLicense(System.Windows.Window parent_window, IBackgroundServices background_services, IAppSettings app_settings)
        {
            m_parent_window = parent_window;
            m_background_services = background_services;
            m_app_settings = app_settings;
        }

        public void Execute(object parameter)
        {
            // ... Check parameter
            var device = parameter as IDevice;
            if (device != null)
            {
                // ... Create license upgrade dialog
                var dlg = new DlgUpgradeLicense(m_parent_window);
                var vml = new DlgUpgradeLicenseViewModel(m_parent_window, device, dlg);
                dlg.DataContext = vml;
                bool? result = dlg.ShowDialog();
                // Both conditions must hold: ShowDialog returns a nullable bool, so a cancelled or
                // closed dialog skips the write even if the view model had validated a license.
                if (result == true && vml.LicenseValid == true)
                {
                    // Nothing here catches exceptions, so a failing write propagates out of
                    // Execute.
                    DeviceManager.WriteConfigChanges(m_app_settings.Client, device, true);
                }
            }
            else
            {
                ErrorLog.WriteLog(
                    MethodBase.GetCurrentMethod().DeclaringType + "." +
                    MethodBase.GetCurrentMethod().Name +
                    "(): invalid parameter (no device)"
                      );
            }
        }

        public bool CanExecute(object parameter)
        {
            // Unlike firmware update and device deletion, this command is not restricted to device
            // managers.
            return true;
        }

        public event EventHandler CanExecuteChanged;

    }
}
