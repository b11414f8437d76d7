/*
 * Declares the check for whether a USB device, given by id, is connected.
 */
namespace Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model
{
    public interface IIPCUSBMonitor
    {
        bool GetDeviceIsConnected(ulong device_specific_id);
    }
}
