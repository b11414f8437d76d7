/*
 * Handler signature for device data-change events: sender plus event arguments.
 */
namespace Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model
{
	public delegate void DeviceDataChangeEventDelegate(object sender, IDeviceDataChangeEventArgs e);
}
