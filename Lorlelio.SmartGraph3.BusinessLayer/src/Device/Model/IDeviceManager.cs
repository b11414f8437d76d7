/*
 * Extends the cross-process device manager contract with an event that reports device status
 * changes to subscribers.
 */
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
    /// <summary>
    /// Geräteverwalterschnittstelle
    /// </summary>
    public interface IDeviceManager : IIPCDeviceManager
    {
		event DeviceStatusChangeDelegate DeviceStatusChangedEvent;
	}

} // end of namespace
