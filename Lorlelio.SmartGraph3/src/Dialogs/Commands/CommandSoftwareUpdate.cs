/*
 * Requests a manual software update check by setting the update manager's ManualCheck flag; it
 * ignores its parameter and is always enabled.
 */
using System;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AutoUpdate.Model;

namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
    internal class CommandSoftwareUpdate : ICommand
    {

        IAutoUpdateManager AutoUpdateManager { get; set; }

        public CommandSoftwareUpdate(IAutoUpdateManager auto_update_manager) 
        {
            AutoUpdateManager = auto_update_manager;
        }

        public void Execute(object parameter)
        {
            // Execute only sets the flag and returns without waiting for any result.
            AutoUpdateManager.ManualCheck = true;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

    }
}
