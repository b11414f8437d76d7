/*
 * Opens a modal dialog for the serial port settings and lets only a device manager user run it.
 * Execute builds the window with the parent as owner and attaches a view model as its DataContext.
 * It then blocks in ShowDialog until the window closes. Any exception on that path goes to the
 * error log and is not rethrown.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.Tools.Logging;


namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
	/// <summary>
	/// Configure the serial Ports
	/// </summary>
	internal class CommandConfigureSerialPorts : ICommand
	{
		private readonly Window					m_parent_window;
		private readonly IBackgroundServices	m_background_services;
	    private readonly IAppSettings			m_app_settings;

		public CommandConfigureSerialPorts(
			Window parent_window,
			IBackgroundServices background_services,
		    IAppSettings app_settings
		)
		{
			m_parent_window			= parent_window;
			m_background_services	= background_services;
		    m_app_settings			= app_settings;
		}

		public void Execute( object parameter )
		{
			try
			{
				DlgSelectSerialPorts dialog_window = new DlgSelectSerialPorts( m_parent_window );
				// The view model gets the SerialPortConfig taken from the background settings at
				// the moment the command runs, not when the command is constructed.
				DlgSelectSerialPortsViewModel view_model = new DlgSelectSerialPortsViewModel(
					 m_background_services.GetBackgroundSettings().SerialPortConfig
				);
				dialog_window.DataContext = view_model;
				dialog_window.ShowDialog();
			}
			catch ( Exception exception )
			{
				ErrorLog.WriteLog(
					"{0}.{1}(): exception {2}",
					MethodBase.GetCurrentMethod().DeclaringType,
					MethodBase.GetCurrentMethod().Name,
					exception.ToString()
				);
			}
		}

		public bool CanExecute( object parameter )
		{
			// The parameter is ignored; only the user's device manager flag decides.
			return m_app_settings.UserIsDeviceManager;
		}

		public event EventHandler CanExecuteChanged;
	} // end of class CommandConfigureSerialPorts
} // end of namespace Lorlelio.SmartGraph3.Dialogs.Commands
