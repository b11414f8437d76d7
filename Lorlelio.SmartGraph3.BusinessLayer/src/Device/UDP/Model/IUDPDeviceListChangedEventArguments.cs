/*
 * Declares the arguments of a device list change event, naming the GUI client concerned.
 */
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model
{
    public interface IUDPDeviceListChangedEventArguments
    {
        ISG3GuiClient Client { get; set; }
    }
}
