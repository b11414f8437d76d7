/*
 * Builds one row per device the user may see, then one row per configured serial port that no
 * device row uses, and marks each row as to whether it can be reached now. Serial-only devices are
 * tied to the port they last used; other devices are checked through the USB monitor or the device
 * manager. Poll passes all rows to CommandDoManualPoll and closes the dialog; Dispose empties the
 * list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// Lists the devices (serial ones with their port) and the configured serial ports without a
	/// known device; Poll hands the rows to CommandDoManualPoll, which saves the choices and polls.
	/// </summary>
	class DlgManualPollDevicesViewModel : IDisposable
	{
		private readonly DlgManualPollDevices m_dlg;
		private readonly CommandDoManualPoll m_do_manual_poll;

		public DlgManualPollDevicesViewModel(Window parent_window, DlgManualPollDevices dlg, IDialogManager dialog_manager, IBackgroundServices background_services, IAppSettings app_settings)
		{
			m_dlg = dlg;
			m_do_manual_poll = new CommandDoManualPoll(dialog_manager, background_services, app_settings);
			Devices = new ObservableCollection<ManualPollDeviceViewModel>();
			try
			{
				ISerialPortConfig port_config = background_services.GetBackgroundSettings().SerialPortConfig;
				string[] system_ports = System.IO.Ports.SerialPort.GetPortNames();
				// With user management on, only the devices of the current user are listed.
				IDeviceList devices = app_settings.UserManagementActive
					? background_services.DataSource.GetUserDevices(app_settings.Client, app_settings.CurrentUser)
					: background_services.DataSource.GetAllDevices(app_settings.Client);
				foreach (IDevice device in devices ?? Enumerable.Empty<IDevice>())
				{
					// Only devices that can connect by serial alone get a port row; a device that
					// also has network or USB falls to the other branch.
					if (device.SupportsSerialConnection && !device.SupportsNetworkConnection && !device.SupportsUSBConnection)
					{
						// LastComPort 3 gives COM3; if COM3 is not among the configured ports a
						// new SerialPortInfo is made, so the device is still listed, and it counts
						// as available only when the system reports that port name.
						string port_name = "COM" + device.ConfigData.LastComPort;
						SerialPortInfo port_info = port_config.ConfiguredSerialPorts.GetPortByName(port_name) ?? new SerialPortInfo(port_name);
						Devices.Add(new ManualPollDeviceViewModel(device, port_info, system_ports.Contains(port_name)));
					}
					else
					{
						bool available = device.SupportsUSBConnection
							? background_services.USBMonitor.GetDeviceIsConnected(device.ConfigData.DeviceSpecificId)
							: background_services.DeviceManager.GetCanConnectToDevice(app_settings.Client, device);
						Devices.Add(new ManualPollDeviceViewModel(device, null, available));
					}
				}
				foreach (SerialPortInfo port_info in port_config.ConfiguredSerialPorts)
				{
					// Port names are compared exactly, so a configured port already used by a
					// device row is not listed twice.
					if (!Devices.Any(row => row.PortInfo != null && row.PortInfo.PortName == port_info.PortName))
						Devices.Add(new ManualPollDeviceViewModel(null, port_info, system_ports.Contains(port_info.PortName)));
				}
			}
			catch (Exception ex)
			{
				// A failure stops the building, keeps the rows added so far and is only logged;
				// PollCommand is created after the block, so Poll still works.
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
			}
			PollCommand = new RelayCommand(p => Poll());
		}

		public string Title { get { return TransLator.TransLate("DLG_MANUAL_POLL", "<poll devices>"); } }
		public string LabelPoll { get { return TransLator.TransLate("BUTTON_POLL", "<poll>"); } }
		public string LabelCancel { get { return TransLator.TransLate("BUTTON_CANCEL", "<cancel>"); } }

		public ObservableCollection<ManualPollDeviceViewModel> Devices { get; private set; }

		public ICommand PollCommand { get; private set; }

		private void Poll()
		{
			m_do_manual_poll.Execute(Devices);
			m_dlg.DialogResult = true;
		}

		public void Dispose()
		{
			Devices.Clear();
		}
	}
}
