namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// Ereignisbehandlung für Änderungen des Gerätestatus
	/// </summary>
	public delegate void DeviceStatusChangeDelegate(object sender, IDeviceStatusEventArgs e);

} // end of namespace
