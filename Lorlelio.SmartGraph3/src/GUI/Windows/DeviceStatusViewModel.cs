/*
 * Keeps one StatusRow per device, built from each status event of the device manager. The handler
 * only posts the event to the dispatcher; ShowStatus then looks up the device name and either
 * replaces that device's row or appends a new one. Rows is therefore changed only on the
 * dispatcher's thread. Dispose must be called to remove the event subscription made in the
 * constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.GUI.Windows
{
	/// <summary>
	/// One row per device with its last status, fed by the device manager's DeviceStatusChangedEvent
	/// (raised on a background thread, so rows are changed on the window's dispatcher).
	/// </summary>
	public class DeviceStatusViewModel : IDisposable
	{
		/// <summary>
		/// Display strings, already formatted for binding.
		/// </summary>
		public class StatusRow
		{
			public Guid DeviceId { get; set; }
			public string DeviceName { get; set; }
			public string StatusText { get; set; }
			public string Percent { get; set; }
			public string Time { get; set; }
		}

		private readonly IBackgroundServices m_background_services;
		private readonly ISG3GuiClient m_client;
		private readonly Dispatcher m_dispatcher;

		public DeviceStatusViewModel(IBackgroundServices background_services, ISG3GuiClient client, Dispatcher dispatcher)
		{
			m_background_services = background_services;
			m_client = client;
			m_dispatcher = dispatcher;
			Rows = new ObservableCollection<StatusRow>();
			m_background_services.DeviceManager.DeviceStatusChangedEvent += OnDeviceStatusChanged;
		}

		public string Title { get { return TransLator.TransLate("DLG_DEVICE_STATUS", "<device status>"); } }

		public ObservableCollection<StatusRow> Rows { get; private set; }

		private void OnDeviceStatusChanged(object sender, IDeviceStatusEventArgs e)
		{
			m_dispatcher.BeginInvoke(new Action(() => ShowStatus(e)));
		}

		private void ShowStatus(IDeviceStatusEventArgs e)
		{
			// A device the data source does not know is shown by its id.
			IDevice device = m_background_services.DataSource.GetDeviceBySG3Id(m_client, e.DeviceId);
			// Percent stays empty unless the status reports more than zero, and is shown with no
			// decimal places. Time uses the status time, or the current time when there is no
			// status, in the long time pattern.
			StatusRow row = new StatusRow
			{
				DeviceId = e.DeviceId,
				DeviceName = device != null ? device.DeviceDisplayName : e.DeviceId.ToString(),
				StatusText = e.Status != null ? e.Status.ToString() : "",
				Percent = e.Status != null && e.Status.PercentComplete > 0 ? e.Status.PercentComplete.ToString("F0", CultureInfo.CurrentCulture) : "",
				Time = (e.Status != null ? e.Status.StatusDateTime : DateTime.Now).ToString("T", CultureInfo.CurrentCulture)
			};
			// Replacing through the indexer keeps the row's position in the list, so a device
			// keeps its place when its status changes.
			StatusRow old_row = Rows.FirstOrDefault(r => r.DeviceId.Equals(e.DeviceId));
			if (old_row != null)
				Rows[Rows.IndexOf(old_row)] = row;
			else
				Rows.Add(row);
		}

		public void Dispose()
		{
			m_background_services.DeviceManager.DeviceStatusChangedEvent -= OnDeviceStatusChanged;
		}
	}
}
