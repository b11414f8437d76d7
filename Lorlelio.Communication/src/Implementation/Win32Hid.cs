using System;
using System.Runtime.InteropServices;

namespace Lorlelio.Communication.Implementation {
  /// <summary>
  /// hid.dll functions: the HID interface class GUID, a device's vendor/product IDs and its report
  /// sizes.
  /// </summary>
  public static class Win32Hid {
    public const Int32 HIDP_STATUS_SUCCESS = 0x00110000;

    /// <summary>
    /// Size must be set to Marshal.SizeOf of this struct before HidD_GetAttributes is called.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HIDD_ATTRIBUTES {
      public Int32 Size;
      public UInt16 VendorID;
      public UInt16 ProductID;
      public UInt16 VersionNumber;
    }

    /// <summary>
    /// The report lengths include the report ID byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HIDP_CAPS {
      public UInt16 Usage;
      public UInt16 UsagePage;
      public UInt16 InputReportByteLength;
      public UInt16 OutputReportByteLength;
      public UInt16 FeatureReportByteLength;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)] public UInt16[] Reserved;
      public UInt16 NumberLinkCollectionNodes;
      public UInt16 NumberInputButtonCaps;
      public UInt16 NumberInputValueCaps;
      public UInt16 NumberInputDataIndices;
      public UInt16 NumberOutputButtonCaps;
      public UInt16 NumberOutputValueCaps;
      public UInt16 NumberOutputDataIndices;
      public UInt16 NumberFeatureButtonCaps;
      public UInt16 NumberFeatureValueCaps;
      public UInt16 NumberFeatureDataIndices;
    }

    [DllImport("hid.dll", SetLastError = true)]
    public static extern void HidD_GetHidGuid(ref Guid hid_guid);

    [DllImport("hid.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool HidD_GetAttributes(IntPtr hid_device_object, ref HIDD_ATTRIBUTES attributes);

    [DllImport("hid.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool HidD_GetPreparsedData(IntPtr hid_device_object, ref IntPtr preparsed_data);

    [DllImport("hid.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool HidD_FreePreparsedData(IntPtr preparsed_data);

    /// <summary>
    /// Returns HIDP_STATUS_SUCCESS on success.
    /// </summary>
    [DllImport("hid.dll", SetLastError = true)]
    public static extern Int32 HidP_GetCaps(IntPtr preparsed_data, ref HIDP_CAPS capabilities);
  }
}
