/*
 * Declares a USB-attached device with its connection and read-only USB vendor, product and version
 * numbers. It also has settable identifiers and a configuration CRC.
 */
using System;

using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
    public interface IUSBDevice
    {
        IConnection Conn { get; }

        ulong DeviceSpecificId { get; set; }
        ushort DeviceConfigCRC { get; set; }
        Guid SG3DeviceId { get; set; }

        ushort USBVendorID { get; }
        ushort USBProductID { get; }
        ushort USBVersionNumber { get; }
    }
}
