/*
 * Edits go directly to the device's model objects, not to copies held here. The constructor
 * prepares the edited values of the device configuration, of each channel and of each channel
 * group. Every bound property then reads and writes those edited slots. The sub dialog commands
 * receive this view model, so they can set ChannelConfigChanged and call ReFresh. Saving looks at
 * the change flags: a changed configuration goes through the device manager, otherwise the device
 * is only handed to the data source, and changed poll parameters are sent afterwards. DialogResult
 * is set only when saving throws nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
	/// <summary>
	/// Edits a device's configuration through its edited values (IDeviceConfigData.EditedValues and
	/// the channels' edited group attributes). Saving writes a changed configuration to the device
	/// through the device manager, and changed poll parameters to the data source.
	/// </summary>
	public class DeviceEditViewModel : INotifyPropertyChanged
	{
		private readonly Window m_dlg;
		private readonly IDevice m_device;
		private readonly IBackgroundServices m_background_services;
		private readonly IAppSettings m_app_settings;
		/// <summary>
		/// The selected channel backs SelectedChannel, SelectedChannelAttributes and the alarm
		/// history command's CanExecute.
		/// </summary>
		private ISensorChannel m_selected_channel;

		public DeviceEditViewModel(Window dlg, IDevice device, IBackgroundServices background_services, IAppSettings app_settings)
		{
			m_dlg = dlg;
			m_device = device;
			m_background_services = background_services;
			m_app_settings = app_settings;
			// This runs before any binding reads the properties, which all go through
			// EditedValues.
			device.ConfigData.SetEditedValues();
			// A null SensorList gives an empty list. ToList fixes the set of channels for this
			// dialog, while the channel objects stay the device's own.
			Channels = device.SensorList != null ? device.SensorList.ToList() : new List<ISensorChannel>();
			foreach (ISensorChannel channel in Channels)
			{
				channel.SetEditedValues();
				if (channel.ChannelGroupConfigData != null)
					channel.ChannelGroupConfigData.SetGroupEditedValues();
			}
			// With no channels this is null, so SelectedChannelAttributes is null and the alarm
			// history command stays disabled.
			SelectedChannel = Channels.FirstOrDefault();
			ChangeSensorsCommand = new CommandChangeSensors(dlg, this, device, app_settings);
			EditActiveChannelsCommand = new CommandEditActiveSensorChannels(dlg, this, device, app_settings);
			// Saving is enabled only for a user who is device manager.
			SaveCommand = new RelayCommand(p => CloseWindowAndSaveChanges(), p => m_app_settings.UserIsDeviceManager);
			ShowAlarmHistoryCommand = new RelayCommand(p => ShowAlarmHistory(), p => m_selected_channel != null && m_selected_channel.ChannelGroupConfigData != null);
		}

		private IChangeableDeviceAttributes Edited { get { return m_device.ConfigData.EditedValues; } }
		private IL2PDeviceConfigData L2PConfig { get { return m_device.ConfigData as IL2PDeviceConfigData; } }

		public string Title { get { return TransLator.TransLate("DLG_DEVICE_CONFIG", "<device configuration>") + " - " + m_device.DeviceDisplayName; } }

		public string InfoText
		{
			get
			{
				IDeviceConfigData config = m_device.ConfigData;
				// SoftwareVersion shows its high bits as the major number and its low 4 bits as
				// the minor: 0x23 prints as "2.3".
				return String.Format("{0}\nSG3 {1}\nID {2}\n{3}\nSW {4}.{5} / HW {6} / EE {7}\n{8}", m_device.TypeDescription(), m_device.SG3DeviceNr,
				                     config.DeviceSpecificId, config.YearMonthSerialNumber, config.SoftwareVersion >> 4, config.SoftwareVersion & 0xF,
				                     config.HardwareRevision, config.EEVersion, config.LicenseTypeString);
			}
		}

		public string DeviceName { get { return Edited.DeviceName; } set { Edited.DeviceName = value; } }
		public string DeviceDescription { get { return Edited.DeviceDescription; } set { Edited.DeviceDescription = value; } }
		public bool AutoPollActive { get { return Edited.AutoPollActive; } set { Edited.AutoPollActive = value; } }
		public bool AutoPollReadStore { get { return Edited.AutoPollReadStore; } set { Edited.AutoPollReadStore = value; } }
		public TimeIVEnum AutoPollInterval { get { return Edited.AutoPollInterval; } set { Edited.AutoPollInterval = value; } }
		public bool StartStopMode { get { return Edited.StartStopMode; } set { Edited.StartStopMode = value; } }
		/// <summary>
		/// RingMode is the inverse of StartStopMode, so two radio buttons can share the single
		/// stored flag.
		/// </summary>
		public bool RingMode { get { return !Edited.StartStopMode; } set { Edited.StartStopMode = !value; } }
		public uint SampleInterval { get { return Edited.SampleInterval; } set { Edited.SampleInterval = value; } }
		public uint StoreInterval { get { return Edited.StoreInterval; } set { Edited.StoreInterval = value; } }
		public bool SyncClock { get { return Edited.SyncClock; } set { Edited.SyncClock = value; } }
		public bool PreselActive { get { return Edited.PreselActive; } set { Edited.PreselActive = value; } }
		/// <summary>
		/// StoreActive is kept on ConfigData itself, not on EditedValues.
		/// </summary>
		public bool StoreActive { get { return m_device.ConfigData.EditedStoreActive; } set { m_device.ConfigData.EditedStoreActive = value; } }

		public bool SpeakerDisabled
		{
			// Only an L2P configuration has this setting; for other devices it reads false and
			// writes are ignored.
			get { return L2PConfig != null && L2PConfig.EditedSpeakerDisabled; }
			set { if (L2PConfig != null) L2PConfig.EditedSpeakerDisabled = value; }
		}

		public bool DeviceButtonDisabled
		{
			get { return L2PConfig != null && L2PConfig.EditedDeviceButtonDisabled; }
			set { if (L2PConfig != null) L2PConfig.EditedDeviceButtonDisabled = value; }
		}

		/// <summary>
		/// The stored value types: a type is stored while the device's channels of that type are
		/// active, so setting one switches those channels (written like the active channels dialog's).
		/// </summary>
		public bool StoreAvg { get { return GetStoreValueType(ValueTypeEnum.Avg); } set { SetStoreValueType(ValueTypeEnum.Avg, value); } }
		/// <summary>
		/// For example, with two Max channels of which one is active, StoreMax is true; setting it
		/// false deactivates both. Channels without a value type are never counted or changed.
		/// </summary>
		public bool StoreMax { get { return GetStoreValueType(ValueTypeEnum.Max); } set { SetStoreValueType(ValueTypeEnum.Max, value); } }
		public bool StoreMin { get { return GetStoreValueType(ValueTypeEnum.Min); } set { SetStoreValueType(ValueTypeEnum.Min, value); } }
		public bool StoreAct { get { return GetStoreValueType(ValueTypeEnum.Act); } set { SetStoreValueType(ValueTypeEnum.Act, value); } }

		private bool GetStoreValueType(ValueTypeEnum value_type)
		{
			return Channels.Any(channel => channel.ValueType != null && channel.ValueType.ValTypeEnum == value_type && channel.EditedIsActive);
		}

		private void SetStoreValueType(ValueTypeEnum value_type, bool store)
		{
			foreach (ISensorChannel channel in Channels.Where(channel => channel.ValueType != null && channel.ValueType.ValTypeEnum == value_type))
				channel.EditedIsActive = store;
		}

		/// <summary>
		/// The edited network settings of a network device.
		/// </summary>
		public bool UseConnectAddress
		{
			// For devices without an L2P configuration, reads give false and writes are dropped.
			get { return L2PConfig != null && L2PConfig.EditedNetworkConfig.UseConnectAddress; }
			set { if (L2PConfig != null) L2PConfig.EditedNetworkConfig.UseConnectAddress = value; }
		}

		public bool DHCPActive
		{
			get { return L2PConfig != null && L2PConfig.EditedNetworkConfig.DHCPActive; }
			set { if (L2PConfig != null) L2PConfig.EditedNetworkConfig.DHCPActive = value; }
		}

		/// <summary>
		/// The intervals offered for polling and sampling/storing (in seconds for the latter).
		/// </summary>
		public IEnumerable<TimeIVEnum> Intervals { get { return Enum.GetValues(typeof(TimeIVEnum)).Cast<TimeIVEnum>().Where(iv => iv != TimeIVEnum.Unknown); } }
		/// <summary>
		/// Casting a TimeIVEnum to uint gives its underlying value. Only values up to Int24Hours
		/// are offered as store intervals.
		/// </summary>
		public IEnumerable<uint> StoreIntervals { get { return Intervals.Select(iv => (uint)iv).Where(seconds => seconds <= (uint)TimeIVEnum.Int24Hours); } }

		public List<ISensorChannel> Channels { get; private set; }

		public ISensorChannel SelectedChannel
		{
			get { return m_selected_channel; }
			set
			{
				m_selected_channel = value;
				// Both names are raised because the bound group settings depend on the selection.
				NotifyPropertyChanged("SelectedChannel");
				NotifyPropertyChanged("SelectedChannelAttributes");
			}
		}

		/// <summary>
		/// The edited settings of the selected channel's group, which SensorEditControl binds.
		/// </summary>
		public IChangeableSensorChannelGroupAttributes SelectedChannelAttributes
		{
			// This is null when nothing is selected or the channel has no group, which leaves
			// SensorEditControl without a source.
			get { return m_selected_channel != null && m_selected_channel.ChannelGroupConfigData != null ? m_selected_channel.ChannelGroupConfigData.EditedValues : null; }
		}

		public ICommand ChangeSensorsCommand { get; private set; }
		public ICommand EditActiveChannelsCommand { get; private set; }
		public ICommand SaveCommand { get; private set; }
		public ICommand ShowAlarmHistoryCommand { get; private set; }

		/// <summary>
		/// Shows the alarm limits kept for the selected channel's group, as the API's
		/// GetAlarmSettingsHistory gives them: the group's limit, then each stored change.
		/// </summary>
		private void ShowAlarmHistory()
		{
			// The command's CanExecute requires a selected channel with a group, so group is not
			// null here.
			ISensorChannelGroupConfigData group = m_selected_channel.ChannelGroupConfigData;
			MessageBox.Show(m_dlg, AlarmHistory(TransLator.TransLate("DLG_SENSOR_EDIT_ALARM_MIN", "<alarm min>"), group.AlarmMin, group.AlarmMinValues) + "\n\n"
			                       + AlarmHistory(TransLator.TransLate("DLG_SENSOR_EDIT_ALARM_MAX", "<alarm max>"), group.AlarmMax, group.AlarmMaxValues),
			                TransLator.TransLate("DLG_SENSOR_EDIT_SHOW_ALARM_HISTORY", "<show alarm history>"));
		}

		private static string AlarmHistory(string label, double limit, ISensorValueList values)
		{
			// Changes are listed by MeasureTime, oldest first, one per line after the limit, e.g.
			// "alarm min 5" then a line per change. The numbers and times use the current
			// culture's formatting.
			return label + " " + limit + String.Concat(values.OrderBy(value => value.MeasureTime).Select(value => "\n" + value.MeasureTime + "   " + value.Value));
		}

		/// <summary>
		/// Set by the sensor type and active channel dialogs when they changed the channels.
		/// </summary>
		public bool ChannelConfigChanged { get; set; }

		public void CloseWindowAndSaveChanges()
		{
			try
			{
				// The connect address is the program's own and not written to the device; it is
				// stored with the device's other edits.
				if (L2PConfig != null && !L2PConfig.IpConfigChanged)
					L2PConfig.CurrentNetworkConfig = L2PConfig.EditedNetworkConfig;
				// Setting DialogResult closes the modal dialog. Because it comes after
				// SaveChanges, an exception leaves the dialog open and is only logged.
				SaveChanges();
				m_dlg.DialogResult = true;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
			}
		}

		private void SaveChanges()
		{
			// The poll flag is read before any of the writes below.
			bool poll_changed = m_device.ConfigData.PollConfigChanged;
			// Channel changes come either from the sub dialogs' flag or from any channel reporting
			// changed configuration data.
			bool channels_changed = ChannelConfigChanged || Channels.Any(channel => channel.ConfigurationDataChanged);
			// Exactly one of the two calls runs: a configuration write through the device manager,
			// or only handing the device to the data source.
			if (m_device.ConfigData.ConfigurationDataChanged || channels_changed)
				m_background_services.DeviceManager.WriteConfigChanges(m_app_settings.Client, m_device, true);
			else
				m_background_services.DataSource.SetDevice(m_app_settings.Client, m_device, true);
			// The poll parameters are sent in addition to the call above, never instead of it.
			if (poll_changed)
				m_background_services.DataSource.UpdateDevicePollParams(m_app_settings.Client, m_device, true);
		}

		/// <summary>
		/// Shows the edited values again after a sub dialog changed them.
		/// </summary>
		public void ReFresh()
		{
			// A null property name makes WPF re-read every binding on this object.
			NotifyPropertyChanged(null);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string property_name)
		{
			// With no subscriber nothing is raised.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property_name));
		}
	}
}
