/*
 * Resets the device given as the command parameter by calling Reset on the device manager of the
 * background services for the current client. A parameter that is not an IDevice is only written
 * to the error log. Only a device manager user can run the command.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.Tools.Logging;


namespace Lorlelio.SmartGraph3.Dialogs.Commands
{
	// resets a device
	internal class CommandResetDevice : ICommand
	{
		private readonly IBackgroundServices	m_background_services;
	    private readonly IAppSettings			m_app_settings;

		private IDeviceManager DeviceManager
		{
			get
			{
				return m_background_services.DeviceManager;
			}
		}

		public CommandResetDevice(
			IBackgroundServices background_services,
		    IAppSettings app_settings 
		)
		{
			m_background_services	= background_services;
		    m_app_settings			= app_settings;
		}

		public void Execute( object parameter )
		{
			IDevice device = parameter as IDevice;
			if ( device != null )
			{
				// The device manager is looked up through the background services at the time of
				// the call.
				DeviceManager.Reset( m_app_settings.Client, device, true );
			}
			else
			{
				// A null parameter also ends up here, because the as-cast then yields null.
				ErrorLog.WriteLog(
					"{0}.{1}(): invalid parameter (no device)",
					MethodBase.GetCurrentMethod().DeclaringType,
					MethodBase.GetCurrentMethod().Name
				);
			}
		}

		public bool CanExecute( object parameter )
		{
			return m_app_settings.UserIsDeviceManager;
		}

		public event EventHandler CanExecuteChanged;
	} // end of class CommandResetDevice
} // end of namespace Lorlelio.SmartGraph3.Dialogs.Commands
