/*
 * Turns the loaded devices and the saved display configs into display view models and wires each
 * one's commands. LoadDevices fills Devices and the sensor-id lookup, and it has to run before
 * CreateDataDisplays, because only configs of devices in Devices become device displays.
 * PrintCommand must be set before displays are built, because its value is copied into each
 * display, page and diagram when they are created. Every display built is kept by its display id,
 * so DeleteSnapShot and SnapshotChanged can reach the matching view model and refresh its
 * snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.Dialogs.GuiConfigDialogs;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;
using Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.GUI.Implementation
{
	/// <summary>
	/// Builds the GUI's devices and data displays: one display per device (made on first sight,
	/// showing all its channels in one diagram) plus the user's own displays, all from the saved
	/// layout; and applies renamed or deleted snapshots.
	/// </summary>
	public class SG3Factory : ISG3Factory
	{
		private readonly IAppSettings m_app_settings;
		private readonly IBackgroundServices m_background_services;
		private readonly IGuiConfigData m_gui_config_data;
		private readonly Window m_owner;
		/// <summary>
		/// Maps sensor id to channel across all loaded devices. LoadDevices rebuilds it, and
		/// GetSensorChannel reads it. If two channels share a sensor id, the one from the later
		/// device wins.
		/// </summary>
		private readonly Dictionary<Guid, IGuiSensorChannel> m_channels = new Dictionary<Guid, IGuiSensorChannel>();
		/// <summary>
		/// Holds the displays built so far, keyed by display id. A display built later with the
		/// same id replaces the entry. CreateDataDisplays disposes and clears all of them before it
		/// rebuilds.
		/// </summary>
		private readonly Dictionary<Guid, DataDisplayViewModel> m_data_displays = new Dictionary<Guid, DataDisplayViewModel>();

		public SG3Factory(IAppSettings app_settings, IBackgroundServices background_services, IGuiConfigData gui_config_data, Window owner)
		{
			m_app_settings = app_settings;
			m_background_services = background_services;
			m_gui_config_data = gui_config_data;
			m_owner = owner;
			// Devices starts empty, so calling CreateDataDisplays before LoadDevices builds only
			// the user displays.
			Devices = new List<IGuiDevice>();
		}

		/// <summary>
		/// The print command the displays hand their print buttons.
		/// </summary>
		public ICommand PrintCommand { get; set; }

		/// <summary>
		/// Each LoadDevices call replaces this with a new list, so a list returned by an earlier
		/// call is not updated.
		/// </summary>
		public IList<IGuiDevice> Devices { get; private set; }

		/// <summary>
		/// Reads the devices the current user may see.
		/// </summary>
		public IList<IGuiDevice> LoadDevices()
		{
			// Both the list and the lookup are reset first, so a failed read leaves nothing from a
			// previous call.
			Devices = new List<IGuiDevice>();
			m_channels.Clear();
			// Any exception is logged and stops the loop, so Devices keeps the devices added up to
			// that point and is still returned.
			try
			{
				// With user management on, only the devices the current user may see for the
				// client are read; otherwise all of the client's devices are read.
				IDeviceList devices = m_app_settings.UserManagementActive
					? m_background_services.DataSource.GetUserDevices(m_app_settings.Client, m_app_settings.CurrentUser)
					: m_background_services.DataSource.GetAllDevices(m_app_settings.Client);
				if (devices != null)
				{
					foreach (IDevice device in devices)
					{
						GuiDevice gui_device = new GuiDevice(device, m_background_services.DataSource, m_app_settings.Client);
						Devices.Add(gui_device);
						// Each channel is registered by its sensor id, so displays can find it
						// later through GetSensorChannel.
						foreach (IGuiSensorChannel channel in gui_device.Channels)
							m_channels[channel.SensorId] = channel;
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
			}
			return Devices;
		}

		public IGuiSensorChannel GetSensorChannel(Guid sensor_id)
		{
			IGuiSensorChannel channel;
			// Returns null for a sensor id that no loaded device has.
			return m_channels.TryGetValue(sensor_id, out channel) ? channel : null;
		}

		public IList<IDataDisplayViewModel> CreateDataDisplays()
		{
			// The old view models are disposed and forgotten before new ones are built, so
			// repeated calls don't leave stale displays reachable by id.
			foreach (DataDisplayViewModel data_display in m_data_displays.Values)
				data_display.Dispose();
			m_data_displays.Clear();
			foreach (IGuiDevice device in Devices)
			{
				// A device seen for the first time gets a new config stored under its device id.
				// Configs that already exist are kept as saved.
				if (m_gui_config_data.GetDeviceDataDisplayConfig(device.DeviceId) == null)
					m_gui_config_data.DeviceDataDisplayConfigList[device.DeviceId] = NewDeviceDataDisplay(device);
			}
			// Sorting happens before the build, so the device displays are returned in the sorted
			// config order.
			m_gui_config_data.SortDeviceDataDisplays();
			List<IDataDisplayViewModel> data_displays = new List<IDataDisplayViewModel>();
			foreach (DeviceDataDisplayConfigData config in m_gui_config_data.DeviceDataDisplayConfigList.Values)
			{
				// A config whose device is not in Devices stays in the saved layout but gets no
				// display.
				if (Devices.Any(device => device.DeviceId.Equals(config.DeviceId)))
					data_displays.Add(CreateDataDisplay(config));
			}
			// User displays come after the device displays and are always built, whatever devices
			// were loaded.
			foreach (UserDataDisplayConfigData config in m_gui_config_data.UserDataDisplayConfigList.Values)
				data_displays.Add(CreateDataDisplay(config));
			return data_displays;
		}

		/// <summary>
		/// A new display of the user's own, with one empty diagram.
		/// </summary>
		public IDataDisplayViewModel CreateUserDataDisplay()
		{
			UserDataDisplayConfigData config = new UserDataDisplayConfigData(m_background_services.ProtocolManager, m_app_settings.DiagramSettings, m_app_settings);
			// The number is the count of existing user displays plus one; with two already saved,
			// the name is the translated text followed by " 3".
			config.Name = TransLator.TransLate("USER_VIEW_DEFAULT_NAME", "<view>") + " " + (m_gui_config_data.UserDataDisplayConfigList.Count + 1);
			AddPageWithDiagram(config, config.Name, Enumerable.Empty<IGuiSensorChannel>());
			// The config is stored before the view model is created, so it is saved together with
			// the other user displays.
			m_gui_config_data.UserDataDisplayConfigList[config.DataDisplayId] = config;
			return CreateDataDisplay(config);
		}

		private DeviceDataDisplayConfigData NewDeviceDataDisplay(IGuiDevice device)
		{
			DeviceDataDisplayConfigData config = new DeviceDataDisplayConfigData(m_background_services.ProtocolManager, m_app_settings.DiagramSettings, m_app_settings);
			config.DeviceId = device.DeviceId;
			// The display id equals the device id, which is the key CreateDataDisplays uses for
			// device configs, so the display can be found by device id.
			config.DataDisplayId = device.DeviceId;
			config.SG3DeviceNr = device.Device.SG3DeviceNr;
			config.Name = device.DisplayName;
			DateTime first, last;
			// Only the first channel's value range is used. If it has values ending at 10:00, the
			// display shows the day from 10:00 the day before. Without channels or values, the
			// config's default range stays.
			if (device.Channels.Count > 0 && device.Channels[0].GetValueTimeRange(out first, out last))
			{
				config.EndDateTime = last;
				config.StartDateTime = last.AddDays(-1);
			}
			// AddPageWithDiagram copies the config's start and end into the diagram, so the time
			// range has to be set before this call.
			AddPageWithDiagram(config, device.DisplayName, device.Channels);
			return config;
		}

		private void AddPageWithDiagram(DataDisplayConfigData config, string name, IEnumerable<IGuiSensorChannel> channels)
		{
			PageConfigData page = new PageConfigData { Name = name };
			// The page and its single diagram both take the given name, and the diagram starts
			// with the display's time range.
			DiagramConfigData diagram = new DiagramConfigData(m_app_settings.DiagramSettings) { Name = name, StartDateTime = config.StartDateTime, EndDateTime = config.EndDateTime };
			foreach (IGuiSensorChannel channel in channels)
			{
				CurveConfigData curve = new CurveConfigData(channel.SensorId, m_app_settings.DiagramSettings) { Name = channel.Name, Description = channel.Description };
				// The default colour of the sensor type is used only when both the channel's type
				// and the type list exist; otherwise the curve keeps its own default.
				if (channel.ChannelSensorType != null && m_app_settings.SensorTypeList != null)
					curve.LineColor = m_app_settings.SensorTypeList.GetDefaultColor(channel.ChannelSensorType.STypeEnum);
				// Curves are keyed by sensor id, so a channel listed twice yields one curve.
				diagram.CurveConfigDataList[channel.SensorId] = curve;
			}
			// Both keys are newly created objects' ids, and Dictionary.Add throws if an id is
			// already present.
			page.DiagramConfigDataList.Add(diagram.DiagramId, diagram);
			config.PageConfigDataList.Add(page.PageId, page);
		}

		private DataDisplayViewModel CreateDataDisplay(DataDisplayConfigData config)
		{
			DataDisplayViewModel data_display = new DataDisplayViewModel(config, this, m_app_settings, m_owner);
			// One settings command per display is shared by the display, its pages and its
			// diagrams, and each of them opens the same dialog for the whole display.
			ICommand settings_command = new RelayCommand(p => ShowDataDisplaySettings(data_display));
			data_display.DataDisplaySettingsCommand = settings_command;
			data_display.PrintDataDisplayCommand = PrintCommand;
			foreach (IPageViewModel page in data_display.Pages)
				AssignPageCommands(data_display, page, settings_command);
			// Pages added after creation get the same commands, so new pages and their diagrams
			// are wired like the first ones.
			data_display.Pages.CollectionChanged += (sender, e) =>
			{
				if (e.NewItems != null)
					foreach (IPageViewModel page in e.NewItems)
						AssignPageCommands(data_display, page, settings_command);
			};
			// Registered by display id so that SnapshotChanged can find and refresh it.
			m_data_displays[config.DataDisplayId] = data_display;
			return data_display;
		}

		private void AssignPageCommands(DataDisplayViewModel data_display, IPageViewModel page, ICommand settings_command)
		{
			page.SynchronizeDiagramsCommand = data_display.SynchronizeDiagramsCommand;
			page.ShowSliderCommand = data_display.ShowSliderCommand;
			page.PageSettingsCommand = settings_command;
			page.PrintPageCommand = PrintCommand;
			page.PrintTableCommand = PrintCommand;
			foreach (IDiagramViewModel diagram in page.Diagrams)
				AssignDiagramCommands(diagram, settings_command);
			// Diagrams that the page adds later also get the settings and print commands.
			page.DiagramAdded += (p, diagram) => AssignDiagramCommands(diagram, settings_command);
		}

		private void AssignDiagramCommands(IDiagramViewModel diagram, ICommand settings_command)
		{
			diagram.DiagramSettingsCommand = settings_command;
			diagram.PrintDiagramCommand = PrintCommand;
		}

		private void ShowDataDisplaySettings(DataDisplayViewModel data_display)
		{
			try
			{
				DlgCompleteDataDisplaySettings dlg = new DlgCompleteDataDisplaySettings(m_owner);
				DlgCompleteDataDisplaySettingsViewModel vm = new DlgCompleteDataDisplaySettingsViewModel(data_display, m_app_settings);
				dlg.DataContext = vm;
				// The dialog edits the display itself; on Cancel a copy taken before shows it as it was.
				data_display.UpdateConfigData();
				// The snapshot is taken after UpdateConfigData, so it holds the display's current
				// state, not the last saved one.
				SnapShotConfigData before = new SnapShotConfigData(data_display.Name, data_display.ConfigData, m_app_settings.DiagramSettings);
				string description = data_display.Description;
				// Guid.Empty is kept when no page is selected and is passed unchanged to
				// SelectPage on Cancel.
				Guid page_id = data_display.SelectedPage != null ? data_display.SelectedPage.PageId : Guid.Empty;
				// ShowDialog returns a nullable bool, and only true applies the edits; false or
				// null restore the earlier state.
				if (dlg.ShowDialog() == true)
				{
					vm.ApplyChanges();
				}
				else
				{
					// The name and description are restored separately from the snapshot, and the
					// page is selected last because ShowSnapShot rebuilds the pages.
					data_display.Name = before.Name;
					data_display.Description = description;
					data_display.ShowSnapShot(before);
					data_display.SelectPage(page_id);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
			}
		}

		public void DeleteSnapShot(Guid data_display_id, Guid snapshot_id)
		{
			// An unknown display id changes nothing and raises no refresh.
			DataDisplayConfigData config = m_gui_config_data.GetDataDisplayConfig(data_display_id);
			if (config == null)
				return;
			// Removes every snapshot with that id. When none matches, the display is still
			// refreshed.
			config.SnapShots.RemoveAll(snapshot => snapshot.SnapshotId.Equals(snapshot_id));
			SnapshotChanged(data_display_id, snapshot_id);
		}

		public void SnapshotChanged(Guid data_display_id, Guid snapshot_id)
		{
			DataDisplayViewModel data_display;
			// Only a display that has already been built is refreshed; a config without a view
			// model is skipped.
			if (m_data_displays.TryGetValue(data_display_id, out data_display))
				data_display.RefreshSnapShots();
		}
	}
}
