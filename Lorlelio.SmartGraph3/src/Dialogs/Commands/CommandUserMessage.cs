/*
 * Shows a modal simple message dialog. A string parameter becomes the message text.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
    internal class CommandUserMessage : ICommand
    {
        readonly Window m_parent_window;

        public CommandUserMessage(System.Windows.Window parent_window)
        {
            m_parent_window = parent_window;
        }

        public void Execute(object parameter)
        {
            var dlg = new DlgSimpleUserMessage( m_parent_window );
            var vml = new DlgSimpleUserMessageViewModel();
            // Parameters that are not strings, including null, leave the view model's default
            // message, and the dialog still opens.
            if (parameter is string)
            {
                vml.UserMessage = (string)parameter;
            }
            dlg.DataContext = vml;
            dlg.ShowDialog();
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

    }
}
