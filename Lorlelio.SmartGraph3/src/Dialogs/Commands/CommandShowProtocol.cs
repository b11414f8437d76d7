using System;
using System.Reflection;
using System.Windows.Input;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
    /// <summary>
    /// Class for presenting the communications protocol.
    /// </summary>
    public class CommandShowProtocol:ICommand
    {
        /// <summary>
        /// Service for open/close other GUI-dialogs
        /// </summary>
        public IDialogManager DialogManager { get; set; }

        /// <summary>
        /// Initialized an instance of interface ICommand.
        /// </summary>
        /// <param name="dialog_manager">Service for open/close other GUI-dialogs.</param>
        public CommandShowProtocol(IDialogManager dialog_manager)
        {
            // The setter is public, so Execute uses whichever dialog manager is set when it runs.
            DialogManager = dialog_manager;
        }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to null.</param>
        public void Execute(object parameter)
        {
            // Every exception from opening the protocol is logged and swallowed, including one
            // caused by a null DialogManager. No failure reaches the caller.
            try
            {
                DialogManager.ShowProtocolDlg();
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
        /// <returns>
        /// true if this command can be executed; otherwise, false.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            // The parameter is ignored and no user rights are checked.
            return true;
        }

        /// <summary>
        /// Can be used to notify about state changes that affect whether or not the command should be executed.
        /// </summary>
        public event EventHandler CanExecuteChanged;
    }
}
