using System;

using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// Wird benötigt, um Device- und DeviceManager-Objekte im Geräteguiclient zu injezieren.
	/// Dies führt eine Statusmeldung des Geräts
	/// </summary>
	public interface IDeviceStatusSender
	{
		/// <summary>
		/// Reports a status change for a single device.
		/// </summary>
		void InvokeDeviceStatusChange(object sender, ISG3GuiClient client, Guid device_id, IDeviceStatus status, bool auto_poll_active);

		/// <summary>
		/// Variant for actions that involve two devices at once, such as dialogs that manage two
		/// devices.
		/// </summary>
		void InvokeDeviceStatusChange(object sender, ISG3GuiClient client, Guid device_id1, Guid device_id2, IDeviceStatus status, bool auto_poll_active);
	}

} // end of namespace
