/*
 * Opens the modal firmware-update dialog for the device passed as the command parameter. Its view
 * model receives the parent window, the device, the dialog itself, the background services, the
 * app settings and the dialog manager. The command is enabled only for device managers. A
 * parameter that is not a device is logged and nothing is shown.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
    internal class CommandUpdateFirmware : ICommand
    {

        #region private data

        readonly Window m_parent_window;

        readonly IAppSettings m_app_settings;

        readonly IDialogManager m_dialog_manager;

        readonly IBackgroundServices m_background_services;

        #endregion /* private data */

        IDeviceManager DeviceManager
        {
            get { return m_background_services.DeviceManager; }
        }

        public CommandUpdateFirmware(System.Windows.Window parent_window , IBackgroundServices background_services, IAppSettings app_settings, IDialogManager dialog_manager)
        {
            m_background_services = background_services;
            m_parent_window = parent_window;
            m_app_settings = app_settings;
            m_dialog_manager = dialog_manager;
        }

        public void Execute(object parameter)
        {
            // ... Check parameter
            var device = parameter as IDevice;
            // A null parameter or one of another type fails the cast and goes to the logging
            // branch.
            if (device != null)
            {
                // ... Create firmware update dialog
                var dlg = new DlgUpdateFirmware(m_parent_window);
                var vml = new DlgUpdateFirmwareViewModel(m_parent_window, device, dlg, m_background_services, m_app_settings, m_dialog_manager);
                dlg.DataContext = vml;
                // Blocks until the dialog closes; the dialog result is not used here.
                dlg.ShowDialog();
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
            // Ignores the parameter, so enabling depends only on the current user's role.
            return m_app_settings.UserIsDeviceManager;
        }

        public event EventHandler CanExecuteChanged;

    }
}
