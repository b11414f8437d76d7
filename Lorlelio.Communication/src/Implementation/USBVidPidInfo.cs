/*
 * Answers whether a USB vendor ID and product ID are accepted, and which DeviceTypeEnum class a
 * product ID belongs to. Product IDs live in a dictionary filled once by the constructor, where a
 * flag decides whether eight further IDs are included. The vendor check is a single comparison
 * with one constant and does not use the table.
 */
using System;
using System.Collections.Generic;
using Lorlelio.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Implementation;
using System.Net.Sockets;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.StringUtils;

namespace Lorlelio.Communication.Implementation {
  /// <summary>
  /// As an instance field, the product table is part of the serialized state, while the constants
  /// are not.
  /// </summary>
  [Serializable]
  public class USBVidPidInfo : IUSBVidPidInfo {
    /// <summary>
    /// Maps to OtherDevice but still counts as a valid PID, so PidIsValid(17) is true while
    /// GetDeviceClass(17) gives unknown.
    /// </summary>
    const int USB_PRODUCT_ID_DUMMY = 17;
    const int USB_PRODUCT_ID_OPUS20 = 2050;
    const int USB_PRODUCT_ID_XA1000 = 4097;
    const int USB_PRODUCT_ID_OMNIPORT_30 = 4872;
    const int USB_PRODUCT_ID_XC200 = 4359;
    const int USB_PRODUCT_ID_XC250 = 4360;
    const int USB_PRODUCT_ID_PALL_WS19D = 5137;
    const int USB_PRODUCT_ID_XP100 = 4626;
    const int USB_PRODUCT_ID_XP200 = 4628;
    const int USB_PRODUCT_ID_XP400 = 4627;
    const int USB_PRODUCT_ID_CLIMMATE = 5143;
    const int USB_PRODUCT_ID_TALVANO = 5906;
    const int USB_PRODUCT_ID_T3000 = 4357;
    const int USB_PRODUCT_ID_DL200P = 4102;
    const int USB_PRODUCT_ID_T260 = 5124;
    const int USB_PRODUCT_ID_T210 = 5123;
    const int USB_PRODUCT_ID_HS1 = 5393;
    const int USB_PRODUCT_ID_T510 = 4368;
    const int USB_PRODUCT_ID_T610 = 4369;
    const int USB_PRODUCT_ID_T660 = 4370;

    /// <summary>
    /// Keyed by product ID; the readonly reference is fixed, and only InitializeDictionary adds
    /// entries.
    /// </summary>
    readonly Dictionary<int, DeviceTypeEnum> m_valid_pids = new Dictionary<int, DeviceTypeEnum>();
    /// <summary>
    /// The single accepted vendor ID: VidIsValid(9169) is true and every other value false.
    /// </summary>
    const int USB_VENDOR_ID_OBDERIA = 9169;

    /// <summary>
    /// allow_tallafen adds eight more product IDs to the table; the table cannot be changed after
    /// construction.
    /// </summary>
    public USBVidPidInfo(bool allow_tallafen) {
      InitializeDictionary(allow_tallafen);
    }

    private void InitializeDictionary(bool allow_tallafen) {
      // Cleared first so the table holds only what this call adds. Add throws on a duplicate key,
      // so a new product ID equal to any existing one would make the constructor throw.
      m_valid_pids.Clear();
      m_valid_pids.Add(USB_PRODUCT_ID_DUMMY, DeviceTypeEnum.OtherDevice);
      m_valid_pids.Add(USB_PRODUCT_ID_OPUS20, DeviceTypeEnum.LoggerNGDevice);
      m_valid_pids.Add(USB_PRODUCT_ID_XA1000, DeviceTypeEnum.HandheldNGDevice);
      m_valid_pids.Add(USB_PRODUCT_ID_OMNIPORT_30, DeviceTypeEnum.HandheldNGDevice);
      m_valid_pids.Add(USB_PRODUCT_ID_TALVANO, DeviceTypeEnum.HandheldNGDevice);
      m_valid_pids.Add(USB_PRODUCT_ID_PALL_WS19D, DeviceTypeEnum.HandheldNGDevice);
      m_valid_pids.Add(USB_PRODUCT_ID_XP200, DeviceTypeEnum.HandheldNGDevice);
      m_valid_pids.Add(USB_PRODUCT_ID_XP400, DeviceTypeEnum.HandheldNGDevice);
      m_valid_pids.Add(USB_PRODUCT_ID_CLIMMATE, DeviceTypeEnum.HandheldNGDevice);
      m_valid_pids.Add(USB_PRODUCT_ID_XC200, DeviceTypeEnum.HandheldNGDeviceXc);
      m_valid_pids.Add(USB_PRODUCT_ID_XC250, DeviceTypeEnum.HandheldNGDeviceXc);
      m_valid_pids.Add(USB_PRODUCT_ID_XP100, DeviceTypeEnum.HandheldNGDeviceXp);
      // Without the flag these IDs are unknown: PidIsValid(4102) is false and GetDeviceClass(4102)
      // falls back to OtherDevice.
      if (allow_tallafen) {
        m_valid_pids.Add(USB_PRODUCT_ID_DL200P, DeviceTypeEnum.LoggerNGDevice);
        m_valid_pids.Add(USB_PRODUCT_ID_T3000, DeviceTypeEnum.HandheldNGDevice);
        m_valid_pids.Add(USB_PRODUCT_ID_T210, DeviceTypeEnum.HandheldNGDeviceXc);
        m_valid_pids.Add(USB_PRODUCT_ID_T260, DeviceTypeEnum.HandheldNGDeviceXc);
        m_valid_pids.Add(USB_PRODUCT_ID_HS1, DeviceTypeEnum.HandheldNGDeviceXc);
        m_valid_pids.Add(USB_PRODUCT_ID_T660, DeviceTypeEnum.HandheldNGDeviceXc);
        m_valid_pids.Add(USB_PRODUCT_ID_T510, DeviceTypeEnum.HandheldNGDeviceXc);
        m_valid_pids.Add(USB_PRODUCT_ID_T610, DeviceTypeEnum.HandheldNGDeviceXc);
      }

    }

    /// <summary>
    /// Checks table membership only; the vendor ID plays no part here.
    /// </summary>
    public bool PidIsValid(int usb_product_id) {
      return m_valid_pids.ContainsKey(usb_product_id);
    }

    public bool VidIsValid(int vendor_id) {
      return vendor_id == USB_VENDOR_ID_OBDERIA;
    }

    /// <summary>
    /// An unlisted PID gives OtherDevice, the same class as the listed ID 17.
    /// </summary>
    public DeviceTypeEnum GetDeviceClass(int usb_product_id) {
      // ContainsKey guards the indexer, which would throw KeyNotFoundException for an unlisted ID.
      if (m_valid_pids.ContainsKey(usb_product_id)) {
        return m_valid_pids[usb_product_id];
      }
      else {
        return DeviceTypeEnum.OtherDevice;
      }
    }
  }
}
