/*
 * Declares the delegate and event raised when a client's UDP device list changes.
 */
namespace Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model
{
    public delegate void UDPDeviceListChangedEvent(object sender, IUDPDeviceListChangedEventArguments ea);

    public interface IUDPServer : IIPCUDPServer
    {
        event UDPDeviceListChangedEvent UDPDeviceListChanged;
    }
}
