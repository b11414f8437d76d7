using System;
using System.Windows.Input;

namespace Lorlelio.SmartGraph3.GUI
{
	/// <summary>
	/// An ICommand that runs a delegate; the view models use it for their own small actions.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action<object> m_execute;
		private readonly Func<object, bool> m_can_execute;

		public RelayCommand(Action<object> execute, Func<object, bool> can_execute = null)
		{
			m_execute = execute;
			m_can_execute = can_execute;
		}

		public void Execute(object parameter)
		{
			m_execute(parameter);
		}

		public bool CanExecute(object parameter)
		{
			return m_can_execute == null || m_can_execute(parameter);
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}
}
