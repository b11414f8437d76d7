/*
 * Declares the USB monitor event that is raised with the device and its arguments when a new
 * device needs firmware.
 */
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;


namespace Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model
{
    public delegate void NewDeviceNeedsFirmwareEvent(IUSBDevice device, INewDeviceNeedsFirmwareEventArguments ea);

    public interface IUSBMonitor : IIPCUSBMonitor
    {
        event NewDeviceNeedsFirmwareEvent NewDeviceNeedsFirmware;
    }
}
