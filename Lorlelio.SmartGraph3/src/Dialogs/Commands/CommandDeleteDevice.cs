/*
 * Deletes the device passed as the command parameter after the user confirms in a yes/no message
 * box, then sends a UDP broadcast scan. Both calls use the client taken from the app settings.
 * Whether the command is enabled depends only on the current user being a device manager. A
 * parameter that is not a device is logged and otherwise ignored.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
    /// <summary>
    /// delete a device
    /// </summary>
    internal class CommandDeleteDevice : ICommand
    {

        #region private data

        readonly IBackgroundServices m_background_services;

        readonly IAppSettings m_app_settings;

        #endregion /* private data */

        /// <summary>
        /// Looked up through the background services on each access, so the server current at call
        /// time is used.
        /// </summary>
        IUDPServer UDPServer
        {
            get { return m_background_services.UDPServer; }
        }

        IDataSource DataSource
        {
            get { return m_background_services.DataSource; }
        }

        public CommandDeleteDevice(IBackgroundServices background_services, IAppSettings app_settings) 
        {
            m_background_services = background_services;
            m_app_settings = app_settings;
        }

        public void Execute(object parameter)
        {
            var device = parameter as IDevice;
            if (device != null)
            {
                // The default button is No, and any result other than Yes, including closing the
                // box, aborts without deleting.
                if (MessageBox.Show(TransLator.TransLate("DLG_CONFIRM_DELETE_DEVICE",
                    "<really delete device>") + " " + device.DeviceDisplayName + TransLator.TransLate("QUESTION_MARK", "<?>"),
                                    TransLator.TransLate("MSGBOX_CAPTION_INFO", "<information>"),
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question,
                                    MessageBoxResult.No) != MessageBoxResult.Yes)
                {
                    // ... Aborted
                    return;
                }

                // The scan is sent only after DeleteDevice returns; nothing here catches
                // exceptions, so a throwing delete skips the scan and propagates out of Execute.
                DataSource.DeleteDevice(m_app_settings.Client, device);
                UDPServer.SendBroadCastScan(m_app_settings.Client, true);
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

        /// <summary>
        /// Ignores the parameter, so the command can be enabled with no device bound; Execute
        /// covers that case by logging. CanExecuteChanged is never raised in this class.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return m_app_settings.UserIsDeviceManager;
        }

        public event EventHandler CanExecuteChanged;

    }
}
