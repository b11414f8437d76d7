using System;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.Communication.Model {
  /// <summary>
  /// Tells from USB vendor and product IDs whether a device is supported and which device class
  /// it belongs to.
  /// </summary>
  public interface IUSBVidPidInfo {
    bool PidIsValid(int usb_product_id);
    bool VidIsValid(int vendor_id);
    DeviceTypeEnum GetDeviceClass(int usb_product_id);
  }
}
