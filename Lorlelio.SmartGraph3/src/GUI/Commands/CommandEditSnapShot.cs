/*
 * Opens a modal edit dialog for one snapshot's configuration. Only when the user confirms does it
 * hand the held config object to the view model to take the changes, and then notify the factory.
 * The factory learns which display changed from the id given at construction, and which snapshot
 * from the id read off that same config object. The view model is built from the config data and
 * the dialog, and becomes the dialog's data context before it is shown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.SmartGraph3.Dialogs.GuiConfigDialogs;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;

namespace Lorlelio.SmartGraph3.GUI.Commands
{
    class CommandEditSnapShot : ICommand
    {
        private readonly Guid m_data_display_id;
        private readonly ISG3Factory m_sg3_factory;
        private readonly SnapShotConfigData m_snap_shot_config_data;

        private readonly Window m_parent_window;

        #region constructor

        public CommandEditSnapShot(Window parent_window, Guid data_display_id, ISG3Factory sg3_factory, SnapShotConfigData snap_shot_config_data)
        {
            m_parent_window = parent_window; 

            m_data_display_id = data_display_id;
            m_sg3_factory = sg3_factory;
            m_snap_shot_config_data = snap_shot_config_data;
        }

        #endregion constructor

        #region ICommand implementation

        public void Execute(object parameter)
        {
            DlgEditSnapshot dialog = new DlgEditSnapshot(m_parent_window);
            // The view model gets the dialog itself as well as the data, and the data context is
            // set before ShowDialog so bindings resolve when the window opens.
            DlgEditSnapshotViewModel view_model = new DlgEditSnapshotViewModel(m_snap_shot_config_data, dialog);

            dialog.DataContext = view_model;

            dialog.ShowDialog();

            // DialogResult is a nullable bool, so closing the window without setting it leaves
            // null, which like false skips both the update and the notification.
            if (dialog.DialogResult == true)
            {
                view_model.GetChangedAttributes(m_snap_shot_config_data);
                m_sg3_factory.SnapshotChanged(m_data_display_id, m_snap_shot_config_data.SnapshotId);
            }
        }
        
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        #endregion ICommand implementation
    }
}
