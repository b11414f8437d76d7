/*
 * Declares the arguments of a firmware-needed event: device id, destination address, GUI client,
 * and USB vendor and product ids.
 */
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model
{
    public interface INewDeviceNeedsFirmwareEventArguments
    {
        ulong DeviceSpecificId { get; }
        string DestinationAddress { get; }
        ISG3GuiClient Client { get; }
        ushort USBVendorID { get; }
        ushort USBProductID { get; }
    }
}
