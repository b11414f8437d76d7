/*
 * Wraps deletion of one snapshot of one data display as a WPF command. Both ids and the factory
 * are fixed at construction, so Execute ignores its parameter and passes the pair of ids to the
 * factory's delete call.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;

namespace Lorlelio.SmartGraph3.GUI.Commands
{
    class CommandDeleteSnapShot : ICommand
    {
        private readonly Guid       m_data_display_id;
        private readonly ISG3Factory m_sg3_factory;
        private readonly Guid       m_snapshot_id;

        #region constructor

        public CommandDeleteSnapShot(Guid data_display_id, ISG3Factory sg3_factory, Guid snapshot_id)
        {
            m_data_display_id     = data_display_id;
            m_sg3_factory         = sg3_factory;
            m_snapshot_id         = snapshot_id;
        }

        #endregion constructor

        #region ICommand implementation

        public void Execute(object parameter)
        {
            m_sg3_factory.DeleteSnapShot(m_data_display_id, m_snapshot_id);
        }

        /// <summary>
        /// Returns true unconditionally, so bound controls stay enabled whatever parameter they
        /// pass.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        #endregion ICommand implementation
    }
}
