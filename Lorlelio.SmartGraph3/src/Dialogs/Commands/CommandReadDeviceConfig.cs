/*
 * Asks the device manager of the background services to read the configuration of the device
 * passed as the command parameter, on behalf of the current client. A parameter that is not an
 * IDevice is only logged. Only a device manager user can run the command.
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
	/// <summary>
	/// Reads the device config from the device into to the devices settings
	/// </summary>
	internal class CommandReadDeviceConfig : ICommand
	{
		private readonly IBackgroundServices	m_background_services;
	    private readonly IAppSettings			m_app_settings;

		/// <summary>
		/// The manager is fetched from the background services on each access rather than stored.
		/// </summary>
		private IDeviceManager DeviceManager
		{
			get
			{
				return m_background_services.DeviceManager;
			}
		}

		public CommandReadDeviceConfig(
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
				DeviceManager.ReadConfig( m_app_settings.Client, device, true );
			}
			else
			{
				// This branch covers a null parameter as well as a parameter of another type.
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
	} // end of class CommandReadDeviceConfig
} // end of namespace Lorlelio.SmartGraph3.Dialogs.Commands
