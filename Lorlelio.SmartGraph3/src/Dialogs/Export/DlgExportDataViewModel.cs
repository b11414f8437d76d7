/*
 * Runs the CSV export dialog. The constructor loads the saved settings through the proxy, then
 * overwrites the time range and channel list from the data display. Params always returns the
 * proxy's ExportParams object, so every edit in the dialog changes that object directly. Export
 * hands the object to CSVExporter. The settings are written back and the dialog closed only after
 * the export succeeds. A failure is logged, shown as StatusText and added as an export error
 * event, and the dialog stays open.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.AppConfig.Implementation;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Export.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.Export
{
	/// <summary>
	/// The CSV export of a data display's channels over its time range. The export settings are
	/// kept per user in ExportConfig.ini (ExportConfigDataProxy) and saved after each export.
	/// </summary>
	class DlgExportDataViewModel : INotifyPropertyChanged
	{
		private readonly DlgExportData m_dlg;
		private readonly IDataSource m_data_source;
		private readonly IBackgroundServices m_background_services;
		private readonly IAppSettings m_app_settings;
		private readonly ExportConfigDataProxy m_proxy;
		private string m_status_text;

		public DlgExportDataViewModel(Window parent_window, DlgExportData dlg, IDataDisplayViewModel view_model, IDataSource data_source, ISG3Factory factory,
		                              IBackgroundServices background_services, IAppSettings app_settings)
		{
			m_dlg = dlg;
			m_data_source = data_source;
			m_background_services = background_services;
			m_app_settings = app_settings;
			m_proxy = new ExportConfigDataProxy(app_settings, background_services);
			// Reads before the display's values are set below, so those values replace the stored
			// range and channel list.
			m_proxy.ReadExportParams();
			if (view_model != null)
			{
				Params.ExportStartDate = view_model.CurrentStartDateTime;
				Params.ExportEndDate = view_model.CurrentEndDateTime;
				// The channel list holds every sensor id used by any curve of any diagram on any
				// page, each once. Ids the factory cannot resolve are dropped. The order follows
				// the dictionaries' enumeration of pages, diagrams and curves.
				Params.ExportSensorList = view_model.PageConfigDataList.Values
					.SelectMany(page => page.DiagramConfigDataList.Values)
					.SelectMany(diagram => diagram.CurveConfigDataList.Keys)
					.Distinct()
					.Select(sensor_id => factory.GetSensorChannel(sensor_id))
					.Where(channel => channel != null)
					.Select(channel => channel.SensorChannel)
					.ToList();
				// The file name is set only when no export folder is stored. It becomes the
				// display's name plus .csv in the user data path, so a display named Hall 1 gives
				// Hall 1.csv there.
				if (String.IsNullOrEmpty(Params.ExportFolder))
					Params.ExportFileName = Path.Combine(app_settings.ProgramSettings.UserSpecificDataPath, view_model.Name + ".csv");
			}
			BrowseCommand = new RelayCommand(p => Browse());
			// Export stays disabled until there is a file name and at least one channel.
			ExportCommand = new RelayCommand(p => Export(), p => !String.IsNullOrEmpty(Params.ExportFileName) && Params.ExportSensorList.Count > 0);
		}

		public string Title { get { return TransLator.TransLate("DLG_EXPORT_DATA", "<export data>"); } }
		public string LabelCancel { get { return TransLator.TransLate("BUTTON_CANCEL", "<cancel>"); } }

		public ICSVExportParams Params { get { return m_proxy.ExportParams; } }

		public string StatusText
		{
			get { return m_status_text; }
			private set { m_status_text = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("StatusText")); }
		}

		public ICommand BrowseCommand { get; private set; }
		public ICommand ExportCommand { get; private set; }

		private void Browse()
		{
			Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog { Filter = "CSV (*.csv)|*.csv|* (*.*)|*.*", FileName = Params.ExportFileName };
			// ShowDialog returns a nullable bool, so only an explicit true takes the chosen name.
			// Cancelling keeps the old one.
			if (dialog.ShowDialog(m_dlg) == true)
			{
				Params.ExportFileName = dialog.FileName;
				// Params is still the same object, so the change is announced for the whole
				// property, and bindings then read the new file name.
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Params"));
			}
		}

		private void Export()
		{
			try
			{
				new CSVExporter(m_data_source, m_app_settings.Client).Export(Params);
				// Written only after the file has been written, so a failed export leaves the
				// stored settings as they were.
				m_proxy.WriteExportParams();
				m_dlg.DialogResult = true;
			}
			catch (Exception ex)
			{
				// Catches failures from the export and from saving the settings. DialogResult is
				// not set, so the dialog stays open with the message for another attempt.
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				StatusText = ex.Message;
				m_background_services.ProtocolManager.AddEvent(m_app_settings.Client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.ExportError,
				                                               SG3ErrorCodeEnum.ErrorWritingFile, Params.ExportFileName, ex.Message, true, true);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
