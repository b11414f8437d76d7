/*
 * Accepts a licence key only after Ok has checked both the device and the key, in that order. The
 * device is refused when its config data is not IL2PDeviceConfigData or when it reports no licence
 * support. The trimmed key must then convert to bytes, pass the check against the device-specific
 * id, and give a type other than InvalidLicense. Each failure sets ErrorMessage, which raises
 * PropertyChanged, and leaves the dialog open. Success stores the bytes and closes the dialog with
 * DialogResult true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.Tools.SigAndEnc;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs
{
	/// <summary>
	/// Checks an entered licence key with SG3License against the device's id. Only a key that
	/// decodes for this device is accepted: it becomes the device's edited licence key, which
	/// CommandUpgradeLicense then writes to the device.
	/// </summary>
	class DlgUpgradeLicenseViewModel : INotifyPropertyChanged
	{
		private readonly IDevice m_device;
		private readonly DlgUpgradeLicense m_dlg;
		private string m_error_message;

		public DlgUpgradeLicenseViewModel(Window parent_window, IDevice device, DlgUpgradeLicense dlg)
		{
			m_device = device;
			m_dlg = dlg;
			// The can-execute test keeps Ok from running with a null or empty key, so Ok calls
			// Trim without its own null check.
			OkCommand = new RelayCommand(p => Ok(), p => !String.IsNullOrEmpty(LicenseKey));
		}

		public string Title { get { return TransLator.TransLate("DLG_UPGRADE_LICENSE", "<upgrade license>"); } }
		public string LabelLicenseKey { get { return TransLator.TransLate("LABEL_LICENSE_KEY", "<license key>"); } }
		public string LabelCancel { get { return TransLator.TransLate("BUTTON_CANCEL", "<cancel>"); } }
		public string DeviceText { get { return m_device.DeviceDisplayName; } }
		public string CurrentLicense { get { return m_device.ConfigData.LicenseTypeString; } }

		public string LicenseKey { get; set; }

		/// <summary>
		/// Set to true only after a key has been accepted, just before the dialog closes.
		/// </summary>
		public bool LicenseValid { get; private set; }

		public string ErrorMessage
		{
			get { return m_error_message; }
			private set
			{
				m_error_message = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("ErrorMessage"));
			}
		}

		public ICommand OkCommand { get; private set; }

		private void Ok()
		{
			IL2PDeviceConfigData config_data = m_device.ConfigData as IL2PDeviceConfigData;
			SG3License license = new SG3License();
			byte[] license_data;
			SG3LicenseType license_type;
			if (config_data == null || !m_device.LicenseSupported)
			{
				ErrorMessage = TransLator.TransLate("MSG_LICENSE_NOT_SUPPORTED", "<the device has no license>");
				return;
			}
			// The tests short-circuit from left to right, so license_type is read only after
			// CheckLicenseData has assigned it. A key that decodes but gives InvalidLicense is
			// still refused.
			if (!license.LicenseStringToArray(LicenseKey.Trim(), out license_data)
			    || !license.CheckLicenseData(license_data, config_data.DeviceSpecificId, out license_type)
			    || license_type == SG3LicenseType.InvalidLicense)
			{
				ErrorMessage = TransLator.TransLate("MSG_LICENSE_INVALID", "<the license key is not valid for this device>");
				return;
			}
			// The decoded bytes are stored, not the typed text.
			config_data.EditedLicenseKey = license_data;
			LicenseValid = true;
			m_dlg.DialogResult = true;
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
