/*
 * Copies the two bytes of each port of the device's edited external sensor configuration into a
 * row, so edits stay in the rows until OK. OK writes both bytes back for each port where either
 * differs and sets ConfigChanged and SaveChanges together. Closing without OK leaves the ports as
 * they were.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// Edits the external sensor ports of a device (the two settable bytes of each port's
	/// configuration). A changed port configuration has to reach the device at once, so OK asks
	/// the device dialog to save and close (SaveChanges).
	/// </summary>
	class DlgExternalSensorConfigViewModel
	{
		public class PortRow
		{
			public IExtSensorPortConfig Port { get; set; }
			public string Name { get; set; }
			public byte Byte2 { get; set; }
			public byte Byte3 { get; set; }
		}

		private readonly DlgExternalSensorConfig m_dlg;

		public DlgExternalSensorConfigViewModel(Window parent_window, DlgExternalSensorConfig dlg, IDevice device, IAppSettings app_settings)
		{
			m_dlg = dlg;
			IL2PDeviceConfigData config_data = device.ConfigData as IL2PDeviceConfigData;
			// Any missing link (no IL2PDeviceConfigData, no edited external sensor configuration
			// or no port list) gives an empty list and so no rows.
			List<IExtSensorPortConfig> ports = config_data != null && config_data.EditedExtSensorConfig != null && config_data.EditedExtSensorConfig.ExtSensorPorts != null
				? config_data.EditedExtSensorConfig.ExtSensorPorts : new List<IExtSensorPortConfig>();
			// Rows are named by position, counted from 1: the third port is shown as Port 3.
			Ports = ports.Select((port, index) => new PortRow { Port = port, Name = "Port " + (index + 1), Byte2 = port.Byte2, Byte3 = port.Byte3 }).ToList();
			// OK can run only while the user is a device manager.
			OkCommand = new RelayCommand(p => Ok(), p => app_settings.UserIsDeviceManager);
		}

		public string Title { get { return TransLator.TransLate("DLG_EXT_SENSOR_CONFIG", "<external sensors>"); } }

		public List<PortRow> Ports { get; private set; }

		public bool ConfigChanged { get; private set; }

		public bool SaveChanges { get; private set; }

		public ICommand OkCommand { get; private set; }

		private void Ok()
		{
			foreach (PortRow row in Ports.Where(r => r.Port.Byte2 != r.Byte2 || r.Port.Byte3 != r.Byte3))
			{
				row.Port.Byte2 = row.Byte2;
				row.Port.Byte3 = row.Byte3;
				ConfigChanged = true;
			}
			SaveChanges = ConfigChanged;
			m_dlg.DialogResult = true;
		}
	}
}
