/*
 * Works in three steps that share m_firmware_information: Browse or typing sets the list location,
 * LoadList reads the list and picks the entry for the device, and Update fetches the image the
 * entry names and passes it to the device manager. Update can run only while an entry is loaded.
 * Fetch serves both downloads, and every failure ends in StatusText, so the dialog stays open
 * until an update has been started.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Lorlelio.SmartGraph3.AppConfig.Model;
using Lorlelio.SmartGraph3.AutoUpdate.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// Reads a firmware update list (FirmwareUpdateInformationList as XML, from a web address or a
	/// file), takes the entry for the device, fetches its image and hands it to the device manager;
	/// the device status window shows the progress.
	/// </summary>
	class DlgUpdateFirmwareViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Each download may take up to 30 seconds.
		/// </summary>
		private const int TIMEOUT_MS = 30000;

		private readonly IDevice m_device;
		private readonly DlgUpdateFirmware m_dlg;
		private readonly IBackgroundServices m_background_services;
		private readonly IAppSettings m_app_settings;
		private readonly IDialogManager m_dialog_manager;
		/// <summary>
		/// Null until a loaded list holds an entry for the device; LoadList clears it first, so a
		/// failed load disables Update.
		/// </summary>
		private FirmwareUpdateInformation m_firmware_information;
		private string m_status_text;

		public DlgUpdateFirmwareViewModel(Window parent_window, IDevice device, DlgUpdateFirmware dlg, IBackgroundServices background_services,
		                                  IAppSettings app_settings, IDialogManager dialog_manager)
		{
			m_device = device;
			m_dlg = dlg;
			m_background_services = background_services;
			m_app_settings = app_settings;
			m_dialog_manager = dialog_manager;
			BrowseCommand = new RelayCommand(p => Browse());
			LoadListCommand = new RelayCommand(p => LoadList(), p => !String.IsNullOrEmpty(UpdateListLocation));
			UpdateCommand = new RelayCommand(p => Update(), p => m_firmware_information != null);
		}

		public string Title { get { return TransLator.TransLate("DLG_UPDATE_FIRMWARE", "<firmware update>"); } }
		public string LabelUpdateList { get { return TransLator.TransLate("LABEL_FIRMWARE_UPDATE_LIST", "<firmware update list (address or file)>"); } }
		public string LabelLoad { get { return TransLator.TransLate("BUTTON_LOAD", "<load>"); } }
		public string LabelUpdate { get { return TransLator.TransLate("BUTTON_UPDATE", "<update>"); } }
		public string LabelCancel { get { return TransLator.TransLate("BUTTON_CANCEL", "<cancel>"); } }

		public string DeviceText
		{
			// The software version is split into the bits above the low four and the low four
			// bits: 0x23 shows as 2.3.
			get { return String.Format("{0} ({1}.{2})", m_device.DeviceDisplayName, m_device.ConfigData.SoftwareVersion >> 4, m_device.ConfigData.SoftwareVersion & 0xF); }
		}

		public string UpdateListLocation { get; set; }

		public string StatusText
		{
			get { return m_status_text; }
			private set { m_status_text = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("StatusText")); }
		}

		public ICommand BrowseCommand { get; private set; }
		public ICommand LoadListCommand { get; private set; }
		public ICommand UpdateCommand { get; private set; }

		private void Browse()
		{
			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = "XML (*.xml)|*.xml|* (*.*)|*.*", CheckFileExists = true };
			if (dialog.ShowDialog(m_dlg) == true)
			{
				UpdateListLocation = dialog.FileName;
				// Announced so the bound text shows the chosen path.
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("UpdateListLocation"));
			}
		}

		/// <summary>
		/// A web address is downloaded first; a plain path is read as it is.
		/// </summary>
		private string Fetch(string location, string local_name)
		{
			// A location that names an existing file is used in place; anything else is treated as
			// an address and downloaded to the temp folder under local_name, the list and the
			// image each under their own fixed name.
			if (File.Exists(location))
				return location;
			string local_file = Path.Combine(Path.GetTempPath(), local_name);
			HttpClient client = new HttpClient();
			// A failed download becomes an IOException with the client's last error, which the
			// callers catch and show in StatusText.
			if (!client.HttpGetFile(location, local_file, TIMEOUT_MS))
				throw new IOException(client.LastError);
			return local_file;
		}

		private void LoadList()
		{
			m_firmware_information = null;
			try
			{
				FirmwareUpdateInformationList list;
				using (Stream stream = File.OpenRead(Fetch(UpdateListLocation, "SmartGraph3FirmwareList.xml")))
					list = (FirmwareUpdateInformationList)new XmlSerializer(typeof(FirmwareUpdateInformationList)).Deserialize(stream);
				// The deserialized list chooses the entry; null means no firmware for this device
				// and keeps Update disabled.
				m_firmware_information = list.GetFirmwareInfoForDevice(m_device);
				StatusText = m_firmware_information == null
					? TransLator.TransLate("MSG_NO_FIRMWARE_FOR_DEVICE", "<the list holds no firmware for this device>")
					: String.Format("{0} {1} ({2})", TransLator.TransLate("MSG_FIRMWARE_AVAILABLE", "<firmware available:>"),
					                m_firmware_information.SoftwareVersion, m_firmware_information.SoftwareBuildTime);
			}
			catch (Exception ex)
			{
				// A missing file, failed download or malformed XML all end here, with
				// m_firmware_information left null.
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				StatusText = ex.Message;
			}
		}

		private void Update()
		{
			try
			{
				// E.g. a list read from fw\list.xml with FileUrl dev.bin gives fw\dev.bin; a
				// downloaded list resolves dev.bin by URI rules, replacing the last segment of the
				// list's address.
				string location = m_firmware_information.FileUrl;
				// A relative file name is taken from where the list came from.
				if (!Uri.IsWellFormedUriString(location, UriKind.Absolute))
					location = File.Exists(UpdateListLocation) ? Path.Combine(Path.GetDirectoryName(UpdateListLocation), location)
					                                           : new Uri(new Uri(UpdateListLocation), location).ToString();
				FirmwareUpdateFile firmware_file = new FirmwareUpdateFile(m_firmware_information.GetProjectNumber(), m_firmware_information.GetDeviceVariety(),
				                                                          m_firmware_information.GetSoftwareVersion(), m_firmware_information.GetSoftwareBuildTime());
				string error_message;
				// The image is parsed against the device before anything is sent; a rejected image
				// leaves its message in StatusText and nothing reaches the device.
				if (!firmware_file.ParseFirmwareFile(Fetch(location, "SmartGraph3Firmware.bin"), m_device, out error_message))
				{
					StatusText = error_message;
					return;
				}
				// The status window is opened before the update call, so the progress can be
				// followed there.
				m_dialog_manager.ShowDeviceStatusDlg(m_app_settings.Client, false);
				// A refused update keeps the dialog open with a message; only success closes it.
				if (!m_background_services.DeviceManager.UpdateDeviceFirmware(m_app_settings.Client, m_device, firmware_file))
				{
					StatusText = TransLator.TransLate("MSG_FIRMWARE_UPDATE_FAILED", "<the firmware update failed, see the protocol>");
					return;
				}
				m_dlg.DialogResult = true;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex.ToString());
				StatusText = ex.Message;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
