/*
 * Copies the given devices into AssignedDevice rows, ticked where the user already has the device,
 * for the dialog to bind to. Ok replaces the user's assignment with the ticked rows and sets
 * ConfigChanged. Nothing is written to the user before Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.GUI;
using Lorlelio.SmartGraph3.GUI.Model;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.Dialogs.UserAccounts
{
	/// <summary>
	/// One check box per device; OK writes the checked devices to the user's device assignment.
	/// </summary>
	class DlgEditAssignedDevicesViewModel
	{
		public class AssignedDevice
		{
			public Guid DeviceId { get; set; }
			public string Name { get; set; }
			public bool IsAssigned { get; set; }
		}

		private readonly ISG3User m_user;
		private readonly DlgEditAssignedDevices m_dlg;

		public DlgEditAssignedDevicesViewModel(ISG3User user, IEnumerable<IGuiDevice> device_list, DlgEditAssignedDevices dlg)
		{
			m_user = user;
			m_dlg = dlg;
			// A null device list gives an empty list of rows instead of throwing.
			Devices = (device_list ?? Enumerable.Empty<IGuiDevice>())
				.Select(device => new AssignedDevice { DeviceId = device.DeviceId, Name = device.DisplayName, IsAssigned = user.DeviceIsAssigned(device.DeviceId) })
				.ToList();
			OkCommand = new RelayCommand(p => Ok());
		}

		public string Title { get { return TransLator.TransLate("LABEL_ASSIGN_DEVICES", "<assign devices>"); } }
		public string LabelCancel { get { return TransLator.TransLate("BUTTON_CANCEL", "<cancel>"); } }

		public List<AssignedDevice> Devices { get; private set; }

		public bool ConfigChanged { get; private set; }

		public ICommand OkCommand { get; private set; }

		private void Ok()
		{
			// After the clear, only ticked rows are added, so an unticked row is not added back.
			m_user.ClearAssignedDevices();
			foreach (AssignedDevice device in Devices.Where(d => d.IsAssigned))
				m_user.AddDevice(device.DeviceId);
			// ConfigChanged is set on every OK, even when no tick changed.
			ConfigChanged = true;
			m_dlg.DialogResult = true;
		}
	}
}
