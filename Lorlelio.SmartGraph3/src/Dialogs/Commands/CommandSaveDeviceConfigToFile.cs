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
using System.Text.RegularExpressions;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
    /// <summary>
    /// Save the slaver devices properties to a file.
    /// </summary>
    internal class CommandSaveDeviceConfigToFile : ICommand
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
        public CommandSaveDeviceConfigToFile(Window parent_window, IBackgroundServices background_services,
                                             IAppSettings app_settings, IDialogManager dialog_manager)
        {
            m_background_services = background_services;
            m_parent_window = parent_window;
            m_app_settings = app_settings;
            m_dialog_manager = dialog_manager;
        }

        /// <summary>
        /// Asks for a target file and saves the configuration of the selected device to it.
        /// </summary>
        /// <param name="parameter">argument of this function</param>
        public void Execute(object parameter)
        {
            IDevice selected_device = parameter as IDevice;
            if (selected_device != null)
            {
                OpenFileDialog open_file_dialogs = new OpenFileDialog();
                open_file_dialogs.Filter = string.Format("{0} (.cfg)|*.cfg|{1} (*.*)|*.*",
                                                         TransLator.TransLate("FILE_TYPE_NAME_LOGGER_CONFIG",
                                                                              "<logger configuration data>"),
                                                         TransLator.TransLate("FILE_TYPE_NAME_ALL", "<all files>"));
                open_file_dialogs.FilterIndex = 1;
                open_file_dialogs.Multiselect = false;
                // Without this the dialog would reject any new file name, so a configuration could
                // only be saved over an existing file.
                open_file_dialogs.CheckFileExists = false;
                //replace chars that are not allowed in file names, could come from the device name
                //from http://stackoverflow.com/questions/309485/c-sharp-sanitize-file-name
                var invalidFileNameChars = new string(Path.GetInvalidFileNameChars());
                var invalidPathChars = new string(Path.GetInvalidPathChars());
                var invalid_chars = invalidFileNameChars + invalidPathChars;
                // Regex.Escape keeps characters such as '\' or ']' literal inside the character
                // class. Characters that appear in both sets are harmless duplicates.
                var invalid_regex_string = string.Format("[{0}]", Regex.Escape(invalid_chars));
                var invalid_regex = new Regex(invalid_regex_string);
                // The device name is only a suggestion, with every invalid character removed. For
                // example, "Logger 3/A" becomes "Logger 3A". A name made only of invalid
                // characters leaves the suggestion empty.
                open_file_dialogs.FileName = invalid_regex.Replace(selected_device.DeviceDisplayName, "");

                // This stays false if ShowDialog throws, so the exception is logged and nothing is
                // saved.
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
                // Both null and false mean the dialog was cancelled.
                if (dlg_result == true)
                {
                    string filename = open_file_dialogs.FileName;
                    if (!string.IsNullOrEmpty(filename))
                    {
                        FileInfo fileinfo = new FileInfo(filename);
                        // ".cfg" is added only when no extension was typed. For example, "room1"
                        // becomes "room1.cfg", while "room1.bin" is kept.
                        if(fileinfo != null && string.IsNullOrEmpty(fileinfo.Extension))
                        {
                            filename += ".cfg";
                        }
                        // This check must come after the extension is added, so it tests the name
                        // that will actually be written. This dialog gives no overwrite prompt of
                        // its own, so any answer but Yes aborts here.
                        if (File.Exists(filename) &&  MessageBox.Show(string.Format("{0}\n{1}", TransLator.TransLate("DLG_OVERWRITE_FILE", "overwrite file?"), filename),TransLator.TransLate("MSGBOX_CAPTION_INFO", "<info>"),MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                        // The file object only carries the target name. The device manager reads
                        // the configuration from the device.
                        IBinaryDeviceConfigFile config_file = new BinaryDeviceConfigFile();
                        config_file.FileName = filename;
                        m_background_services.DeviceManager.ReadBinaryDeviceConfig(m_app_settings.Client, selected_device, config_file);                      
                    }
                }
            }
            else
            {
                // A null or non-device parameter is only logged; the user sees no message.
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
            // Only the user's rights decide this; the selected device is not considered.
            return m_app_settings.UserIsDeviceManager;
        }

        /// <summary>
        /// Can be used to notify about state changes that affect whether or not the command should be executed.
        /// </summary>
        public event EventHandler CanExecuteChanged;
    }
}
