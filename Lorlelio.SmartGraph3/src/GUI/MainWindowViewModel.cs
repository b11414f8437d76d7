/*
 * Serves as the main window's view model. It builds one command object per menu entry, loads the
 * devices and their channels, and holds the data displays with one tree entry each. Reload is the
 * central step: it copies the shown time ranges into the layout, then refills devices, channels,
 * displays and entries from the factory and restores the selected display by its id. Data source,
 * USB monitor and update events are handled through the window's dispatcher. A device change
 * rebuilds everything, while new data only reloads the displays that show the device's sensors.
 * Close stores the ranges and unhooks those events.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.AutoUpdate.Implementation;
using Lorlelio.SmartGraph3.AutoUpdate.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.Dialogs;
using Lorlelio.SmartGraph3.Dialogs.Commands;
using Lorlelio.SmartGraph3.Dialogs.Controls;
using Lorlelio.SmartGraph3.GUI.ConfigData.Implementation;
using Lorlelio.SmartGraph3.GUI.DataDisplay.Implementation;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.GUI.Implementation;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.GUI
{
	/// <summary>
	/// The main window's view model: every menu command (bound once, with its arguments), the
	/// devices and their channels, and the data displays built by the factory from the saved
	/// layout. Data changes of the data source rebuild or refresh what they concern.
	/// </summary>
	public class MainWindowViewModel : INotifyPropertyChanged
	{
		private readonly Window m_window;
		private readonly IAppSettings m_app_settings;
		private readonly IBackgroundServices m_background_services;
		private readonly IGuiConfigDataProxy m_gui_config;
		private readonly AutoUpdateManager m_auto_update_manager;
		private readonly DialogManager m_dialog_manager;
		/// <summary>
		/// The factory loads the devices and builds the data displays from the layout's config
		/// data; it shares the settings, services and window.
		/// </summary>
		private readonly SG3Factory m_factory;
		/// <summary>
		/// Set only through SelectedDataDisplay, which keeps the tree entries and the stored
		/// selection in step.
		/// </summary>
		private IDataDisplayViewModel m_selected_data_display;
		private IGuiDevice m_selected_device;
		/// <summary>
		/// The update status window while it is open, otherwise null.
		/// </summary>
		private AutoUpdateStatusWindow m_auto_update_window;

		public MainWindowViewModel(Window window, IAppSettings app_settings, IBackgroundServices background_services, IGuiConfigDataProxy gui_config, AutoUpdateManager auto_update_manager)
		{
			m_window = window;
			m_app_settings = app_settings;
			m_background_services = background_services;
			m_gui_config = gui_config;
			m_auto_update_manager = auto_update_manager;
			// Shared by the commands below that show dialogs.
			m_dialog_manager = new DialogManager(window, background_services, app_settings);
			m_factory = new SG3Factory(app_settings, background_services, gui_config.ConfigData, window);
			Devices = new ObservableCollection<IGuiDevice>();
			SensorChannels = new ObservableCollection<SensorChannelTreeviewViewModel>();
			DataDisplays = new ObservableCollection<IDataDisplayViewModel>();
			DataDisplayEntries = new ObservableCollection<DataDisplayTreeviewViewModel>();

			UserAdminCommand = new CommandUserAdmin(window, background_services, app_settings, Devices);
			// Both settings commands are wrapped so that a confirmed colour change rebuilds the
			// displays; the second differs only by its extra true argument.
			ProgramSettingsCommand = ProgramSettingsAndRedraw(new CommandProgramSettings(window, app_settings, m_dialog_manager, background_services));
			ColorSettingsCommand = ProgramSettingsAndRedraw(new CommandProgramSettings(window, app_settings, m_dialog_manager, background_services, true));
			SelectLanguageCommand = new CommandSelectLanguage(window, app_settings.LanguageSettings);
			ConfigureSerialPortsCommand = new CommandConfigureSerialPorts(window, background_services, app_settings);
			PollDevicesCommand = new CommandPollDevices(window, m_dialog_manager, background_services, app_settings);
			ShowDeviceStatusCommand = new CommandShowDeviceStatus(m_dialog_manager, app_settings);
			ShowProtocolCommand = new CommandShowProtocol(m_dialog_manager);
			ReadDeviceConfigCommand = new CommandReadDeviceConfig(background_services, app_settings);
			ResetDeviceCommand = new CommandResetDevice(background_services, app_settings);
			SetDeviceClockCommand = new CommandSetDeviceClock(background_services, app_settings);
			DeleteDeviceCommand = new CommandDeleteDevice(background_services, app_settings);
			SaveDeviceConfigCommand = new CommandSaveDeviceConfigToFile(window, background_services, app_settings, m_dialog_manager);
			LoadDeviceConfigCommand = new CommandLoadDeviceConfigFromFile(window, background_services, app_settings, m_dialog_manager);
			UpdateFirmwareCommand = new CommandUpdateFirmware(window, background_services, app_settings, m_dialog_manager);
			UpgradeLicenseCommand = new CommandUpgradeLicense(window, background_services, app_settings);
			// Editing can run only when the parameter is an IDevice.
			EditDeviceCommand = new RelayCommand(p => EditDevice(p as IDevice), p => p is IDevice);
			ExportDataCommand = new CommandExportData(window, m_factory, background_services.DataSource, background_services, app_settings);
			PrintDataDisplayCommand = new CommandPrintDataDisplay(window, this, app_settings, background_services.ProtocolManager);
			PrintSetupCommand = new CommandPrintSetup(background_services.ProtocolManager, app_settings);
			SoftwareUpdateCommand = new CommandSoftwareUpdate(auto_update_manager);
			UserMessageCommand = new CommandUserMessage(window);
			AboutCommand = new RelayCommand(p => new Dialogs.DlgAboutSmartGraph3(m_window, m_app_settings.GuiSettings).ShowDialog());
			// A new data display from the factory is added and selected at once.
			NewDataDisplayCommand = new RelayCommand(p => AddDataDisplay(m_factory.CreateUserDataDisplay()));
			// Needs both a selected diagram, found through the selected display and page, and a
			// selected channel; it runs that diagram's own assignment command.
			AddSensorToDiagramCommand = new RelayCommand(p => SelectedDiagram.AssignDiagramSensorsCommand.Execute(SelectedSensorChannel),
			                                             p => SelectedDiagram != null && SelectedSensorChannel != null);
			// Set before Reload, which has the factory build the displays.
			m_factory.PrintCommand = PrintDataDisplayCommand;

			// Hooked before the first Reload and unhooked in Close.
			m_background_services.DataSource.DataChangeEvent += OnDataChange;
			m_background_services.USBMonitor.NewDeviceNeedsFirmware += OnNewDeviceNeedsFirmware;
			m_auto_update_manager.StatusChanged += OnAutoUpdateStatusChanged;
			Reload();
		}

		#region commands

		public ICommand UserAdminCommand { get; private set; }
		public ICommand ProgramSettingsCommand { get; private set; }
		public ICommand ColorSettingsCommand { get; private set; }
		public ICommand SelectLanguageCommand { get; private set; }
		public ICommand ConfigureSerialPortsCommand { get; private set; }
		public ICommand PollDevicesCommand { get; private set; }
		public ICommand ShowDeviceStatusCommand { get; private set; }
		public ICommand ShowProtocolCommand { get; private set; }
		public ICommand ReadDeviceConfigCommand { get; private set; }
		public ICommand ResetDeviceCommand { get; private set; }
		public ICommand SetDeviceClockCommand { get; private set; }
		public ICommand DeleteDeviceCommand { get; private set; }
		public ICommand SaveDeviceConfigCommand { get; private set; }
		public ICommand LoadDeviceConfigCommand { get; private set; }
		public ICommand UpdateFirmwareCommand { get; private set; }
		public ICommand UpgradeLicenseCommand { get; private set; }
		public ICommand EditDeviceCommand { get; private set; }
		public ICommand ExportDataCommand { get; private set; }
		public ICommand PrintDataDisplayCommand { get; private set; }
		public ICommand PrintSetupCommand { get; private set; }
		public ICommand SoftwareUpdateCommand { get; private set; }
		public ICommand UserMessageCommand { get; private set; }
		public ICommand AboutCommand { get; private set; }
		public ICommand NewDataDisplayCommand { get; private set; }
		public ICommand AddSensorToDiagramCommand { get; private set; }

		#endregion

		public ObservableCollection<IGuiDevice> Devices { get; private set; }

		public IGuiDevice SelectedDevice
		{
			get { return m_selected_device; }
			set { m_selected_device = value; NotifyPropertyChanged("SelectedDevice"); }
		}

		public ObservableCollection<SensorChannelTreeviewViewModel> SensorChannels { get; private set; }

		public SensorChannelTreeviewViewModel SelectedSensorChannel { get; set; }

		public ObservableCollection<IDataDisplayViewModel> DataDisplays { get; private set; }

		public ObservableCollection<DataDisplayTreeviewViewModel> DataDisplayEntries { get; private set; }

		private IDiagramViewModel SelectedDiagram
		{
			// Null when no display or no page is selected.
			get { return SelectedDataDisplay != null && SelectedDataDisplay.SelectedPage != null ? SelectedDataDisplay.SelectedPage.SelectedDiagram : null; }
		}

		public IDataDisplayViewModel SelectedDataDisplay
		{
			get { return m_selected_data_display; }
			set
			{
				m_selected_data_display = value;
				// A null selection leaves the stored id as it was.
				if (value != null)
					m_gui_config.ConfigData.SelectedDataDisplayId = value.DataDisplayId;
				// Marks the entries whose id matches the selection; with null, none is marked.
				foreach (DataDisplayTreeviewViewModel entry in DataDisplayEntries)
					entry.IsSelected = value != null && entry.ConfigData.DataDisplayId.Equals(value.DataDisplayId);
				NotifyPropertyChanged("SelectedDataDisplay");
			}
		}

		public void SelectDataDisplay(Guid data_display_id)
		{
			IDataDisplayViewModel data_display = DataDisplays.FirstOrDefault(d => d.DataDisplayId.Equals(data_display_id));
			// Reselecting the current display is skipped. The setter sets m_selected_data_display
			// before it marks the entries, so an entry's IsSelected change that calls back in here
			// stops at this check instead of looping.
			if (data_display != null && data_display != m_selected_data_display)
				SelectedDataDisplay = data_display;
		}

		/// <summary>
		/// Reads the devices again and builds the data displays anew from the layout.
		/// </summary>
		private void Reload()
		{
			try
			{
				// Ranges are saved into the layout first, so the layout the displays are rebuilt
				// from holds the current ranges.
				UpdateConfigData();
				Devices.Clear();
				SensorChannels.Clear();
				foreach (IGuiDevice device in m_factory.LoadDevices())
				{
					Devices.Add(device);
					foreach (IGuiSensorChannel channel in device.Channels)
						SensorChannels.Add(new SensorChannelTreeviewViewModel(device, channel));
				}
				DataDisplays.Clear();
				DataDisplayEntries.Clear();
				// Read before the loop, because each AddDataDisplay selects its display and
				// overwrites SelectedDataDisplayId.
				Guid selected_id = m_gui_config.ConfigData.SelectedDataDisplayId;
				foreach (IDataDisplayViewModel data_display in m_factory.CreateDataDisplays())
					AddDataDisplay(data_display);
				// Falls back to the first display when the stored one no longer exists, and to
				// null when there is none.
				SelectedDataDisplay = DataDisplays.FirstOrDefault(d => d.DataDisplayId.Equals(selected_id)) ?? DataDisplays.FirstOrDefault();
			}
			catch (Exception ex)
			{
				// Any failure is only logged, and the lists may then be partly filled.
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
			}
		}

		private void AddDataDisplay(IDataDisplayViewModel data_display)
		{
			DataDisplays.Add(data_display);
			// User displays and device displays get different tree entry types.
			DataDisplayTreeviewViewModel entry = data_display.ConfigData is UserDataDisplayConfigData
				? (DataDisplayTreeviewViewModel)new UserDataDisplayTreeviewViewModel(data_display.ConfigData, m_app_settings.LanguageSettings)
				: new DeviceDataDisplayTreeviewViewModel(data_display.ConfigData, m_app_settings.LanguageSettings);
			// Selecting an entry in the tree selects its display.
			entry.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == "IsSelected" && entry.IsSelected)
					SelectDataDisplay(entry.ConfigData.DataDisplayId);
			};
			DataDisplayEntries.Add(entry);
			// Each added display becomes the selected one, so during Reload the last one added
			// stays selected until the stored selection is restored.
			SelectedDataDisplay = data_display;
		}

		/// <summary>
		/// Confirmed program settings (ColorChanged) may have changed colours: the data displays are
		/// built anew, so that the diagrams take them.
		/// </summary>
		private ICommand ProgramSettingsAndRedraw(CommandProgramSettings command)
		{
			return new RelayCommand(p =>
			{
				// The settings dialog runs first, and the rebuild follows only when it reports
				// changed colours.
				command.Execute(p);
				if (command.ColorChanged)
					Reload();
			});
		}

		private void EditDevice(IDevice device)
		{
			DlgEditDevice dlg = new DlgEditDevice(m_window);
			dlg.DataContext = new DeviceEditViewModel(dlg, device, m_background_services, m_app_settings);
			if (dlg.ShowDialog() != true)
				device.ConfigData.SetEditedValues();
		}

		/// <summary>
		/// The data source reports a change (on a background thread).
		/// </summary>
		private void OnDataChange(object sender, IDeviceDataChangeEventArgs e)
		{
			// Handled on the UI thread, since each case changes collections or opens windows bound
			// to it.
			m_window.Dispatcher.BeginInvoke(new Action(() =>
			{
				switch (e.EventType)
				{
					case DeviceEventTypeEnum.EventTypeDeviceDeleted:
						// The device leaves the layout before the rebuild, so no rebuilt display
						// includes it.
						m_gui_config.ConfigData.DeleteDeviceFromConfig(e.DeviceId);
						Reload();
						break;
					case DeviceEventTypeEnum.EventTypeDeviceConfigChanged:
					case DeviceEventTypeEnum.EventTypeSensorTypesChanged:
						Reload();
						break;
					case DeviceEventTypeEnum.EventTypeNewDataForDevice:
						// New data from a device not yet in the list rebuilds everything, so the
						// device appears.
						IGuiDevice device = Devices.FirstOrDefault(d => d.DeviceId.Equals(e.DeviceId));
						if (device == null)
						{
							Reload();
							break;
						}
						// Each display showing any sensor of the device sets its current range
						// again, so it takes the new data without moving.
						foreach (IDataDisplayViewModel data_display in DataDisplays.Where(d => device.Channels.Any(channel => d.ContainsSensor(channel.SensorId))))
							data_display.SetTimeInterval(data_display.CurrentStartDateTime, data_display.CurrentEndDateTime, false);
						break;
					case DeviceEventTypeEnum.EventTypeShowDeviceStatus:
						m_dialog_manager.ShowDeviceStatusDlg(m_app_settings.Client, false);
						break;
				}
			}));
		}

		private void OnNewDeviceNeedsFirmware(IUSBDevice device, INewDeviceNeedsFirmwareEventArguments ea)
		{
			// The message is shown on the UI thread through the user message command.
			m_window.Dispatcher.BeginInvoke(new Action(() =>
				UserMessageCommand.Execute(TransLator.TransLate("MSG_NEW_DEVICE_NEEDS_FIRMWARE", "<a device without firmware was connected; please install its firmware>"))));
		}

		/// <summary>
		/// Shows the update status window when the user asked for the check or a new version exists.
		/// </summary>
		private void OnAutoUpdateStatusChanged(string text, string update_url, bool update_available, bool finished, int percent)
		{
			// ManualCheck is read before dispatching, so the queued action uses its value at the
			// time of this status.
			bool manual = m_auto_update_manager.ManualCheck;
			m_window.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (m_auto_update_window == null)
				{
					// An automatic check with no update opens no window; once the window is open,
					// it gets every later status.
					if (!manual && !update_available)
						return;
					m_auto_update_window = new AutoUpdateStatusWindow(m_window, m_auto_update_manager);
					// Clearing the field when the window closes lets the next status open a new
					// one.
					m_auto_update_window.Closed += (sender, e) => m_auto_update_window = null;
					m_auto_update_manager.StatusWindowOpen = true;
					m_auto_update_window.Show();
				}
				m_auto_update_window.ShowStatus(text, update_url, update_available, finished, percent);
			}));
		}

		/// <summary>
		/// Copies the shown time ranges into the layout, before it is written.
		/// </summary>
		public void UpdateConfigData()
		{
			foreach (IDataDisplayViewModel data_display in DataDisplays)
				data_display.UpdateConfigData();
		}

		public void Close()
		{
			// Ranges are stored first; after unhooking, no later data change rebuilds the
			// displays.
			UpdateConfigData();
			m_background_services.DataSource.DataChangeEvent -= OnDataChange;
			m_background_services.USBMonitor.NewDeviceNeedsFirmware -= OnNewDeviceNeedsFirmware;
			m_auto_update_manager.StatusChanged -= OnAutoUpdateStatusChanged;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string property_name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property_name));
		}
	}
}
