/*
 * Opens a modal dialog for editing the device's active sensor channels. Afterwards it copies the
 * dialog's ConfigChanged flag into the owning DeviceEditViewModel and calls ReFresh on that view
 * model, whether or not anything changed.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
    class CommandEditActiveSensorChannels : ICommand
    {
        private readonly IDevice m_device;
        private readonly DeviceEditViewModel m_vm;
        private readonly Window m_parent_window;
        private readonly IAppSettings m_app_settings;

        public CommandEditActiveSensorChannels(
                                  Window parent_window
                                ,DeviceEditViewModel vm 
                                ,IDevice device 
                                ,IAppSettings app_settings)
        {
            m_device = device;
            m_vm = vm;
            m_parent_window = parent_window;
            m_app_settings = app_settings;
        }


        public void Execute(object parameter)
        {

            var DLG_SENSOR_CONFIG = new DlgEditActiveSensorChannels(m_parent_window);

            var VM_SENSOR_CONFIG = 
                new DlgEditActiveSensorChannelsViewModel(m_app_settings,m_device,DLG_SENSOR_CONFIG);

            DLG_SENSOR_CONFIG.DataContext = VM_SENSOR_CONFIG;

            // ShowDialog blocks, so ConfigChanged is read only after the dialog has closed.
            DLG_SENSOR_CONFIG.ShowDialog();

            // This overwrites any earlier ChannelConfigChanged value, so a dialog that reports no
            // change clears a flag set by an earlier edit.
            m_vm.ChannelConfigChanged = VM_SENSOR_CONFIG.ConfigChanged;
            m_vm.ReFresh();

        }

        /// <summary>
        /// The command is always enabled, and CanExecuteChanged is never raised in this class.
        /// </summary>
        public bool CanExecute(object parameter) { return (true); }
        public event EventHandler CanExecuteChanged;
    }
}
