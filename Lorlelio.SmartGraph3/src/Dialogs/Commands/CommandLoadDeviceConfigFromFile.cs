/*
 * Loads a configuration file from disk and writes it to the device passed as the command
 * parameter, but only if the file fits that device. Execute shows an open-file dialog and reads
 * the chosen file into a BinaryDeviceConfigFile. It then compares the file's project number,
 * device variety and software version with the device's ConfigData. At the first mismatch it shows
 * an error box and stops. When all three match, the file goes to the background services' device
 * manager together with the client from the app settings. CanExecute lets only users flagged as
 * device managers run the command.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Microsoft.Win32;
using System.IO;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
    /// <summary>
    /// Load the slaver devices properties
    /// </summary>
    internal class CommandLoadDeviceConfigFromFile : ICommand
    {
        /// <summary>
        /// The window "owning" this command
        /// </summary>
        private readonly Window m_parent_window;

        /// <summary>
        /// Persistent application data.
        /// </summary>
        private readonly IAppSettings m_app_settings;

        /// <summary>
        /// Service for open/close other GUI-dialogs
        /// </summary>
        private readonly IDialogManager m_dialog_manager;

        /// <summary>
        /// Service for device communication.
        /// </summary>
        private readonly IBackgroundServices m_background_services;

        /// <summary>
        /// Looked up from the background services on each access, so it returns whatever device
        /// manager they hold at that moment.
        /// </summary>
        private IDeviceManager DeviceManager
        {
            get { return m_background_services.DeviceManager; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="background_services">Service for device communication.</param>
        /// <param name="parent_window">The window "owning" this command</param>
        /// <param name="app_settings">Persistent application data.</param>
        /// <param name="dialog_manager">Service for open/close other GUI-dialogs</param>
        public CommandLoadDeviceConfigFromFile(Window parent_window, IBackgroundServices background_services,
                                               IAppSettings app_settings, IDialogManager dialog_manager)
        {
            m_background_services = background_services;
            m_parent_window = parent_window;
            m_app_settings = app_settings;
            m_dialog_manager = dialog_manager;
        }

        /// <summary>
        /// Asks for a configuration file and writes it to the selected device if it matches the device.
        /// </summary>
        /// <param name="parameter">argument of this function</param>
        public void Execute(object parameter)
        {
            // The "as" cast yields null for null or for any object that is not an IDevice, so such
            // a parameter reaches the logging branch at the end instead of throwing.
            IDevice selected_device = parameter as IDevice;
            if (selected_device != null)
            {
                OpenFileDialog open_file_dialogs = new OpenFileDialog();
                // The filter holds pairs of display text and pattern separated by '|': the first
                // pair shows *.cfg files and the second shows all files. The labels are
                // translated, with the given fallback texts.
                open_file_dialogs.Filter = string.Format("{0} (.cfg)|*.cfg|{1} (*.*)|*.*",
                                             TransLator.TransLate("FILE_TYPE_NAME_LOGGER_CONFIG","<logger configuration data>"),TransLator.TransLate("FILE_TYPE_NAME_ALL","<all files>"));
                // FilterIndex counts from 1, so the .cfg entry is the default.
                open_file_dialogs.FilterIndex = 1;
                open_file_dialogs.Multiselect = false;
                // The dialog refuses names of files that do not exist, so the read below gets an
                // existing path.
                open_file_dialogs.CheckFileExists = true;

                // Starting at false makes a dialog that throws behave like a cancel: the exception
                // is logged and nothing is loaded.
                bool? dlg_result = false;
                try
                {
                    dlg_result = open_file_dialogs.ShowDialog();
                }
                catch (Exception ex)
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                      MethodBase.GetCurrentMethod().Name + "() exception {0}", ex.ToString());
                }
                // ShowDialog returns a nullable bool. Only an explicit true continues; false and
                // null both end the command silently.
                if (dlg_result == true)
                {
                    string filename = open_file_dialogs.FileName;
                    if (!string.IsNullOrEmpty(filename))
                    {
                        IBinaryDeviceConfigFile config_file = new BinaryDeviceConfigFile();
                        config_file.FileName = filename;
                        // Fills the header fields compared below. Exceptions from reading or
                        // parsing are not caught here and leave Execute.
                        config_file.ReadFromDisk(filename);
                        //check for identity of firmware
                        if (config_file.ProjectNr != selected_device.ConfigData.ProjectNumber)
                        {
                            // Message layout: text, device label and the device's value, then the
                            // file label and the file's value.
                            MessageBox.Show(
                                string.Format("{0} {1}: {2} - {3}: {4}", TransLator.TransLate("MSG_CONFIG_FILE_PROJ_MISMATCH", "<project number mismatch>"),
                                              TransLator.TransLate("CONFIG_DEVICE", "<device>"), selected_device.ConfigData.ProjectNumber, TransLator.TransLate("CONFIG_FILE", "<file>"),
                                              config_file.ProjectNr), TransLator.TransLate("MSGBOX_CAPTION_ERROR", "<Error>"));
                            // Returning here means nothing is written. Checks run in the order
                            // project, variety, version, so only the first mismatch is reported.
                            return;
                        }
                        if (config_file.DeviceVariety != selected_device.ConfigData.DeviceVariety)
                        {
                            MessageBox.Show(
                                string.Format("{0} {1}: {2} - {3}: {4}", TransLator.TransLate("MSG_CONFIG_FILE_VARIETY_MISMATCH", "<variety mismatch>"),
                                              TransLator.TransLate("CONFIG_DEVICE", "<device>"), selected_device.ConfigData.DeviceVariety, TransLator.TransLate("CONFIG_FILE", "<file>"),
                                              config_file.DeviceVariety), TransLator.TransLate("MSGBOX_CAPTION_ERROR", "<Error>"));
                            return;
                        }
                        if (config_file.SoftwareVersion != selected_device.ConfigData.SoftwareVersion)
                        {
                            // Versions are shown as high part and low nibble. For example, 0x23
                            // (35) gives 35 >> 4 = 2 and 35 & 0xF = 3, shown as "2.3".
                            MessageBox.Show(
                                string.Format("{0} {1}: {2} - {3}: {4}", TransLator.TransLate("MSG_CONFIG_FILE_VERSION_MISMATCH", "<software version mismatch>"),
                                              TransLator.TransLate("CONFIG_DEVICE", "<device>"), string.Format("{0}.{1}", selected_device.ConfigData.SoftwareVersion >> 4, selected_device.ConfigData.SoftwareVersion & 0xF), TransLator.TransLate("CONFIG_FILE", "File"),
                                              string.Format("{0}.{1}", config_file.SoftwareVersion >> 4, config_file.SoftwareVersion & 0xF)), TransLator.TransLate("MSGBOX_CAPTION_ERROR", "<Error>"));
                            return;
                        }
                        // Reached only after all three checks pass. The device manager receives
                        // the client, the device and the file already read from disk.
                        m_background_services.DeviceManager.WriteBinaryDeviceConfig(m_app_settings.Client, selected_device, config_file);
                    }
                }
            }
            else
            {
                // A missing or wrong parameter is only logged; the user sees no message.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name + "(): invalid parameter (no device)");
            }
        }

        /// <summary>
        /// Check if the current user may manage devices.
        /// </summary>
        /// <param name="parameter">argument of this function</param>
        /// <returns>
        /// true, if the current user is a device manager
        /// </returns>
        public bool CanExecute(object parameter)
        {
            // Ignores the parameter. The command is enabled purely by the current user's rights
            // flag, so invalid parameters are caught later in Execute.
            return m_app_settings.UserIsDeviceManager;
        }

        /// <summary>
        /// Can be used to notify about state changes that affect whether or not the command should be executed.
        /// </summary>
        public event EventHandler CanExecuteChanged;
    }
}
