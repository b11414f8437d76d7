/*
 * Opens a modal sensor configuration dialog for the edited device and passes its result back to
 * the owning DeviceEditViewModel. Execute picks the dialog from m_device.SerialConfigSupported:
 * when it is false, the external sensor configuration dialog opens; otherwise the logger sensor
 * type dialog opens. After either dialog closes, its ConfigChanged flag is copied into the edit
 * view model. Only the external sensor path can also close the edit window and save, which it does
 * when the dialog reports SaveChanges.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
    internal class CommandChangeSensors : ICommand
    {
        private readonly IDevice m_device;
        private readonly DeviceEditViewModel m_vm;
        private readonly Window m_parent_window;
        private readonly IAppSettings m_app_settings;

        public CommandChangeSensors(
                                   Window parent_window
                                  , DeviceEditViewModel vm
                                  , IDevice device
                                  , IAppSettings app_settings)
        {
            m_parent_window = parent_window;
            m_device = device;
            m_vm = vm;
            m_app_settings = app_settings;
        }


        public void Execute(object parameter)
        {

            // Devices without serial config support take this branch and return inside it, so the
            // logger sensor type dialog below opens only when SerialConfigSupported is true.
            if (!m_device.SerialConfigSupported)
            {
                var DLG_XDCR_CONFIG = new DlgExternalSensorConfig(m_parent_window);
                var VM_XDCR_CONFIG = new DlgExternalSensorConfigViewModel(m_parent_window, DLG_XDCR_CONFIG, m_device, m_app_settings);

                DLG_XDCR_CONFIG.DataContext = VM_XDCR_CONFIG;

                // ShowDialog blocks until the dialog closes, so ConfigChanged and SaveChanges are
                // read only after the user has finished.
                DLG_XDCR_CONFIG.ShowDialog();

                // This overwrites any earlier ChannelConfigChanged value rather than combining
                // with it.
                m_vm.ChannelConfigChanged = VM_XDCR_CONFIG.ConfigChanged;

                // A save request from the sensor dialog closes the whole device edit window with
                // its changes saved, instead of returning to it.
                if (VM_XDCR_CONFIG.SaveChanges)
                    m_vm.CloseWindowAndSaveChanges();

                return;

            }
            var DLG_SENSOR_CONFIG = new DlgChangeLoggerSensorType(m_parent_window);

            var VM_SENSOR_CONFIG = new DlgChangeLoggerSensorTypeViewModel(DLG_SENSOR_CONFIG, m_device);

            DLG_SENSOR_CONFIG.DataContext = VM_SENSOR_CONFIG;

            DLG_SENSOR_CONFIG.ShowDialog();

            m_vm.ChannelConfigChanged = VM_SENSOR_CONFIG.ConfigChanged;

        }

        /// <summary>
        /// The command is always enabled, and CanExecuteChanged is never raised in this class.
        /// </summary>
        public bool CanExecute(object parameter) { return (true); }
        public event EventHandler CanExecuteChanged;
    }
}
