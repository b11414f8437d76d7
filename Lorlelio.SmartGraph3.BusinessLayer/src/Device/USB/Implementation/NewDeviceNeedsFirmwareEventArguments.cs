using System;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Implementation
{
    /// <summary>
    /// A USB device without firmware was found. The device's identity is copied at creation, so
    /// the arguments cross remoting without the device and its connection.
    /// </summary>
    [Serializable]
    public class NewDeviceNeedsFirmwareEventArguments : INewDeviceNeedsFirmwareEventArguments
    {
        public NewDeviceNeedsFirmwareEventArguments(IUSBDevice usb_device, ISG3GuiClient client)
        {
            Client = client;
            if (usb_device != null)
            {
                DeviceSpecificId = usb_device.DeviceSpecificId;
                DestinationAddress = usb_device.Conn != null ? usb_device.Conn.DestinationAddress : "";
                USBVendorID = usb_device.USBVendorID;
                USBProductID = usb_device.USBProductID;
            }
        }

        public ulong DeviceSpecificId { get; private set; }
        public string DestinationAddress { get; private set; }
        public ISG3GuiClient Client { get; private set; }
        public ushort USBVendorID { get; private set; }
        public ushort USBProductID { get; private set; }
    }
}
