/*
 * Applies the manual-poll choices from a list of device view models and then starts the polls.
 * Execute makes three passes over the same collection. The first writes each item's active flag
 * into the shared serial port configuration or into the device's config data, and sends changed
 * poll parameters. The second decides whether the device status dialog is needed, and the third
 * asks the device manager for data or for identification. Any exception is logged, not rethrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.Dialogs
{
	#region Command Handler

	public class CommandDoManualPoll : ICommand
	{
		#region Construction / Initialization

		readonly IDialogManager m_dialog_manager;
		readonly IBackgroundServices m_background_services;
		readonly IAppSettings m_app_settings;

		/// <summary>
		/// Taken from the background settings once, in the constructor; Execute edits its port list
		/// and saves it through WriteSerialPortConfig.
		/// </summary>
		readonly ISerialPortConfig m_serial_port_config;

		public CommandDoManualPoll(IDialogManager dialog_manager, IBackgroundServices background_services, IAppSettings app_settings)
		{
			m_background_services = background_services;
			m_dialog_manager = dialog_manager;

			m_app_settings = app_settings;

			m_serial_port_config = m_background_services.GetBackgroundSettings().SerialPortConfig;
		}

		#endregion

		private IDeviceManager DeviceManager 
		{ 
			get 
			{ 
				return m_background_services.DeviceManager; 
			} 
		}

		private IDataSource DataSource 
		{ 
			get 
			{ 
				return m_background_services.DataSource; 
			} 
		}

		public void Execute(object parameter)
		{
			try
			{
				// A null parameter casts to null and returns below; a parameter of any other type
				// throws here and ends in the catch block's log entry.
				ObservableCollection<ManualPollDeviceViewModel> observable_collection = (ObservableCollection<ManualPollDeviceViewModel>)parameter;

				SerialPortInfo serial_port_info;

				bool must_write_serial_port_config = false;

				// ret it null, nothing was to be modified
				//
				if (observable_collection == null)
					return;

				IIPCDataSource ipc_data_source = DataSource;
				IIPCDeviceManager ipc_device_manager = DeviceManager;

				// update the manual poll serial port information, if it has been changed
				//
				foreach (ManualPollDeviceViewModel vm in observable_collection)
				{
					if (vm.IsSerialDevice)
					{
						if (vm.PortInfo != null)
						{
							// Ports are matched by name. A known port only has its active flag
							// synced, while an unknown port is added only when the item is active,
							// so inactive unknown ports are never stored.
							serial_port_info = m_serial_port_config.ConfiguredSerialPorts.GetPortByName(vm.PortInfo.PortName);
							if (serial_port_info != null)
							{
								if (serial_port_info.IsActive != vm.IsActive)
								{
									serial_port_info.IsActive = vm.IsActive;
									must_write_serial_port_config = true;
								}
							}
							else
							{
								if (vm.IsActive && vm.PortInfo != null)
								{
									m_serial_port_config.ConfiguredSerialPorts.Add(vm.PortInfo);
									must_write_serial_port_config = true;
								}
							}
						}

						// Any data change on a serial item forces a config write, even when no
						// port flag changed.
						if (vm.DataChanged)
							must_write_serial_port_config = true;

					}
					else if (vm.TheDevice != null)
					{
						if (vm.IsActive != vm.TheDevice.ConfigData.ManualPollActive)
							vm.TheDevice.ConfigData.ManualPollActive = vm.IsActive;
					}

					if (vm.DataChanged && vm.TheDevice != null)
						ipc_data_source.UpdateDevicePollParams(m_app_settings.Client, vm.TheDevice, true);
					
				}

				// The config is written at most once, after all items are applied and before any
				// poll is started.
				if (must_write_serial_port_config)
					m_serial_port_config.WriteSerialPortConfig();

				must_write_serial_port_config = false;
				bool must_show_dialog = false;

				foreach (ManualPollDeviceViewModel vm in observable_collection)
				{
					// An item is eligible when it is active, available and not already
					// auto-polled; serial items also need port info and others need a device.
					// These are the same tests as the third pass, so the dialog appears only when
					// at least one request will follow.
					if (vm.IsActive && vm.IsAvailable && !vm.AutoPollActive)
					{
						if (vm.IsSerialDevice)
						{
							if (vm.PortInfo != null)
								must_show_dialog = true;
						}
						else
						{
							if (vm.TheDevice != null)
								must_show_dialog = true;
						}
					}
				}

				// The dialog is shown before any data or identification request is sent.
				if (must_show_dialog)
					m_dialog_manager.ShowDeviceStatusDlg(m_app_settings.Client, false);


				foreach (ManualPollDeviceViewModel vm in observable_collection)
				{
					if (vm.IsActive && vm.IsAvailable && !vm.AutoPollActive)
					{
						if (vm.IsSerialDevice)
						{
							if (vm.PortInfo != null)
							{
								// A serial port with a known device gets its data read, while one
								// without a device is sent an identification request instead.
								if (vm.TheDevice != null)
									ipc_device_manager.GetSerialDeviceData(m_app_settings.Client, vm.PortInfo, true);
								else
									ipc_device_manager.IdentifySerialDevice(m_app_settings.Client, vm.PortInfo, true);
							}
						}
						else
						{
							if (vm.TheDevice != null)
								ipc_device_manager.GetData(m_app_settings.Client, vm.TheDevice, true);
							
						}
					}
				}

			}
			catch (Exception ex)
			{
				// The log prefix is built from the declaring type and the method name, read by
				// reflection.
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
			}

		}

		public bool CanExecute(object parameter)
		{
			// The command is always enabled; Execute itself returns early on a null parameter.
			return true;
		}

		public event EventHandler CanExecuteChanged;
	}
	#endregion

}
