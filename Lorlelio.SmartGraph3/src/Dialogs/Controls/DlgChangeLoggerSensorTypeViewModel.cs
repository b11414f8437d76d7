/*
 * Builds one row per logger channel of the device, each starting at the channel's edited sensor
 * type, lets the view change the rows, and on OK copies only the changed rows back into the
 * channels. The rows hold the choices, so closing without OK leaves the channels untouched.
 * ConfigChanged tells the caller whether any channel was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// Chooses the sensor type of each logger channel; OK puts the choices into the channels'
	/// edited sensor types, which the device's configuration write sends.
	/// </summary>
	class DlgChangeLoggerSensorTypeViewModel
	{
		public class ChannelSensorType
		{
			public ILoggerSensorChannel Channel { get; set; }
			public string Name { get { return Channel.SensorDisplayName; } }
			/// <summary>
			/// Every value of LoggerSensorTypeEnum, built anew on each read, so every row offers
			/// the same full list.
			/// </summary>
			public IEnumerable<LoggerSensorTypeEnum> SensorTypes { get { return Enum.GetValues(typeof(LoggerSensorTypeEnum)).Cast<LoggerSensorTypeEnum>(); } }
			public LoggerSensorTypeEnum SensorType { get; set; }
		}

		private readonly DlgChangeLoggerSensorType m_dlg;

		public DlgChangeLoggerSensorTypeViewModel(DlgChangeLoggerSensorType dlg, IDevice device)
		{
			m_dlg = dlg;
			// Channels that are not logger channels are left out, and a null sensor list gives no
			// rows.
			Channels = (device.SensorList ?? Enumerable.Empty<ISensorChannel>()).OfType<ILoggerSensorChannel>()
				.Select(channel => new ChannelSensorType { Channel = channel, SensorType = channel.LoggerSTypeInfo.EditedLoggerSTypeEnum })
				.ToList();
			OkCommand = new RelayCommand(p => Ok());
		}

		public string Title { get { return TransLator.TransLate("DLG_CHANGE_SENSOR_TYPE", "<sensor types>"); } }

		public List<ChannelSensorType> Channels { get; private set; }

		public bool ConfigChanged { get; private set; }

		public ICommand OkCommand { get; private set; }

		private void Ok()
		{
			// Only rows whose choice differs from the channel are written, so ConfigChanged stays
			// false when nothing was changed.
			foreach (ChannelSensorType row in Channels.Where(r => r.Channel.LoggerSTypeInfo.EditedLoggerSTypeEnum != r.SensorType))
			{
				row.Channel.LoggerSTypeInfo.EditedLoggerSTypeEnum = row.SensorType;
				ConfigChanged = true;
			}
			m_dlg.DialogResult = true;
		}
	}
}
