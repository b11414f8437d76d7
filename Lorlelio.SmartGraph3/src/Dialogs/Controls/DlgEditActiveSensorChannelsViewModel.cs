/*
 * Copies each channel's edited active flag into a row, lets the view tick rows, and on OK checks
 * the count of ticked rows against the device's limit before writing any flag back. A rejected OK
 * writes nothing and keeps the dialog open with ErrorMessage set; an accepted one writes only the
 * changed flags and closes it. OK can run only while the user is a device manager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// Chooses which channels the device measures (edited active flags), at most the device's
	/// maximum number of active channels.
	/// </summary>
	class DlgEditActiveSensorChannelsViewModel : INotifyPropertyChanged
	{
		public class ChannelRow
		{
			public ISensorChannel Channel { get; set; }
			public string Name { get { return Channel.SensorDisplayName; } }
			public bool IsActive { get; set; }
		}

		private readonly IDevice m_device;
		private readonly DlgEditActiveSensorChannels m_dlg;
		private string m_error_message;

		public DlgEditActiveSensorChannelsViewModel(IAppSettings app_settings, IDevice device, DlgEditActiveSensorChannels dlg)
		{
			m_device = device;
			m_dlg = dlg;
			Channels = (device.SensorList ?? Enumerable.Empty<ISensorChannel>())
				.Select(channel => new ChannelRow { Channel = channel, IsActive = channel.EditedIsActive }).ToList();
			OkCommand = new RelayCommand(p => Ok(), p => app_settings.UserIsDeviceManager);
		}

		public string Title { get { return TransLator.TransLate("DLG_DEVICE_CONFIG_SENSOR_ACTIVE_CONFIG", "<active channels>"); } }

		public string MaxActiveText
		{
			// Shows the device's value unchanged; Ok treats zero or less as no limit.
			get { return String.Format("{0} {1}", TransLator.TransLate("LABEL_MAX_ACTIVE_CHANNELS", "<maximum active channels:>"), m_device.MaxActiveChannels); }
		}

		public List<ChannelRow> Channels { get; private set; }

		public string ErrorMessage
		{
			get { return m_error_message; }
			private set { m_error_message = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ErrorMessage")); }
		}

		public bool ConfigChanged { get; private set; }

		public ICommand OkCommand { get; private set; }

		private void Ok()
		{
			// A limit of zero or less disables the check. With a limit of 4 and five ticked rows,
			// the message is shown and nothing is written, so no channel is left half changed.
			if (m_device.MaxActiveChannels > 0 && Channels.Count(row => row.IsActive) > m_device.MaxActiveChannels)
			{
				ErrorMessage = TransLator.TransLate("MSG_TOO_MANY_ACTIVE_CHANNELS", "<too many active channels>");
				return;
			}
			foreach (ChannelRow row in Channels.Where(r => r.Channel.EditedIsActive != r.IsActive))
			{
				row.Channel.EditedIsActive = row.IsActive;
				ConfigChanged = true;
			}
			m_dlg.DialogResult = true;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
