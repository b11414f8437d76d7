/*
 * Copies the settings into plain properties in the constructor, lets the view edit them, and
 * writes them back in Save. Colour edits go into m_edited_colors, keyed by sensor type, and
 * SelectedColor reads that dictionary before the type's own default colour. Save works through
 * folders, program and API settings, update settings, colours and background in that order, then
 * logs an event and, if the API settings changed, passes them to the engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.SmartGraph3.Helper;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// The program settings dialog: data folders, sensor type colours, the diagram background and
	/// the automatic update check. Colours picked here are kept in the dialog until saving, so
	/// Cancel leaves them as they were. Saving writes them; a changed user data folder is moved to
	/// the new place first. A changed SmartGraph3 API setting goes to the engine too, which then
	/// restarts or stops the API.
	/// </summary>
	class DlgProgramSettingsViewModel : System.ComponentModel.INotifyPropertyChanged
	{
		private ISensorType m_selected_sensor_type;

		private readonly DlgProgramSettings m_dlg;
		private readonly IAppSettings m_app_settings;
		private readonly IBackgroundServices m_background_services;
		/// <summary>
		/// Holds only the colours set through SelectedColor; the sensor types themselves keep their
		/// old colours until Save.
		/// </summary>
		private readonly Dictionary<ISensorType, Color> m_edited_colors = new Dictionary<ISensorType, Color>();

		public DlgProgramSettingsViewModel(Window parent_window, DlgProgramSettings dlg, ISensorTypeInfo sensor_type_info, IAppSettings app_settings,
		                                   IDialogManager dialog_manager, IBackgroundServices background_services)
		{
			m_dlg = dlg;
			m_app_settings = app_settings;
			m_background_services = background_services;
			AppDataPath = app_settings.ProgramSettings.AppDataPath;
			UserSpecificDataPath = app_settings.ProgramSettings.UserSpecificDataPath;
			AutoCheckForUpdates = app_settings.AutoUpdateSettings.AutoCheckActive;
			AutoUpdateCheckInterval = app_settings.AutoUpdateSettings.CheckIntervalDays;
			SG3APIActive = app_settings.ProgramSettings.SG3APIActive;
			SG3APIPort = app_settings.ProgramSettings.SG3APIPort;
			// Only pure black counts as dark; any other stored colour shows as light.
			DiagramBackgroundDark = app_settings.DiagramSettings.DiagramBackgroundColor == Colors.Black;
			SensorTypes = app_settings.SensorTypeList != null ? app_settings.SensorTypeList.ToList() : new List<ISensorType>();
			// With a sensor type given, the matching type is selected, or none if the list holds
			// no match; without one, the first type, or none for an empty list.
			SelectedSensorType = sensor_type_info != null ? SensorTypes.FirstOrDefault(type => type.STypeEnum == sensor_type_info.STypeEnum) : SensorTypes.FirstOrDefault();
			SaveCommand = new RelayCommand(p => Save());
		}

		public string AppDataPath { get; set; }

		public string UserSpecificDataPath { get; set; }

		public bool AutoCheckForUpdates { get; set; }

		public int AutoUpdateCheckInterval { get; set; }

		public bool SG3APIActive { get; set; }

		public ushort SG3APIPort { get; set; }

		/// <summary>
		/// Dark (black) or light (white) diagram background; the two radio buttons bind both sides.
		/// </summary>
		public bool DiagramBackgroundDark { get; set; }

		public bool DiagramBackgroundLight { get { return !DiagramBackgroundDark; } set { DiagramBackgroundDark = !value; } }

		public List<ISensorType> SensorTypes { get; private set; }

		public ISensorType SelectedSensorType
		{
			get { return m_selected_sensor_type; }
			set
			{
				m_selected_sensor_type = value;
				// SelectedColor is announced rather than SelectedSensorType, so the colour picker
				// switches to the colour of the newly chosen type.
				if (PropertyChanged != null)
					PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SelectedColor"));
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The default colour of the selected sensor type, as edited in the dialog.
		/// </summary>
		public Color SelectedColor
		{
			get
			{
				Color color;
				if (SelectedSensorType != null && m_edited_colors.TryGetValue(SelectedSensorType, out color))
					return color;
				return SelectedSensorType != null ? SelectedSensorType.DefaultColor : Colors.Black;
			}
			set
			{
				// Setting the colour already shown adds no entry; with no type selected the value
				// is dropped. Picking the default back after another colour still stores it, since
				// the shown colour differs.
				if (SelectedSensorType == null || SelectedColor == value)
					return;
				m_edited_colors[SelectedSensorType] = value;
			}
		}

		public ICommand SaveCommand { get; private set; }

		private void Save()
		{
			try
			{
				string old_user_path = m_app_settings.ProgramSettings.UserSpecificDataPath;
				// An empty path or the same path in other letter case (C:\Data and c:\data) moves
				// nothing.
				if (!String.IsNullOrEmpty(UserSpecificDataPath) && !String.Equals(old_user_path, UserSpecificDataPath, StringComparison.OrdinalIgnoreCase))
				{
					// If the move fails, the old path stays in the settings, a message is shown
					// and Save goes on with the other settings.
					if (new FileAndDirMover(m_background_services.ProtocolManager, m_app_settings).MoveDirectory(old_user_path, UserSpecificDataPath, true, true))
						m_app_settings.ProgramSettings.UserSpecificDataPath = UserSpecificDataPath;
					else
						MessageBox.Show(m_dlg, TransLator.TransLate("MSG_MOVE_DATA_FOLDER_FAILED", "<the data folder could not be moved, see the protocol>"));
				}
				m_app_settings.ProgramSettings.AppDataPath = AppDataPath;
				// Compared before the next two lines overwrite the stored values.
				bool api_changed = m_app_settings.ProgramSettings.SG3APIActive != SG3APIActive || m_app_settings.ProgramSettings.SG3APIPort != SG3APIPort;
				m_app_settings.ProgramSettings.SG3APIActive = SG3APIActive;
				m_app_settings.ProgramSettings.SG3APIPort = SG3APIPort;
				m_app_settings.ProgramSettings.WriteProgramSettings();
				m_app_settings.AutoUpdateSettings.AutoCheckActive = AutoCheckForUpdates;
				m_app_settings.AutoUpdateSettings.CheckIntervalDays = AutoUpdateCheckInterval;
				m_app_settings.AutoUpdateSettings.WriteIni();
				// Only now do the sensor types get their new colours, and the sensor type file is
				// written only if at least one was edited.
				foreach (KeyValuePair<ISensorType, Color> edited_color in m_edited_colors)
					edited_color.Key.DefaultColor = edited_color.Value;
				if (m_edited_colors.Count > 0)
					m_app_settings.WriteSensorTypeConfig();
				// Rewritten only when the choice differs from what is stored, so a stored colour
				// that is neither black nor white survives a save that leaves Light chosen.
				if (DiagramBackgroundDark != (m_app_settings.DiagramSettings.DiagramBackgroundColor == Colors.Black))
				{
					m_app_settings.DiagramSettings.DiagramBackgroundColor = DiagramBackgroundDark ? Colors.Black : Colors.White;
					m_app_settings.WriteDiagramBgColorSettings();
				}
				// An event is added on every save, whether or not anything changed.
				m_background_services.ProtocolManager.AddEvent(m_app_settings.Client, false, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.ProgramOptionChanged,
				                                               SG3ErrorCodeEnum.NoError, TransLator.TransLate("DLG_PROGRAM_SETTINGS", "<program settings>"), "", false, true);
				if (api_changed)
				{
					// The engine (the service's own or, in-process, these same settings) takes the
					// port from its program settings when the API starts.
					IBackgroundSettings background_settings = m_background_services.GetBackgroundSettings();
					background_settings.ProgramSettings.SG3APIActive = SG3APIActive;
					background_settings.ProgramSettings.SG3APIPort = SG3APIPort;
					m_background_services.SetBackroundSettings(background_settings);
					// The API is always stopped first, so a new port takes effect on restart, and
					// a deactivated API stays stopped.
					m_background_services.SmartGraph3API.StopAPI();
					if (SG3APIActive)
						m_background_services.SmartGraph3API.StartAPI();
				}
			}
			catch (Exception ex)
			{
				// Any exception is only logged; the steps after the failing one are not done.
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
			}
		}
	}
}
