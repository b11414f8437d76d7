using System;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Lorlelio.Tools;
using Lorlelio.Tools.Logging;

namespace Lorlelio.Communication.Implementation
{
    /// <summary>
    /// Collection of Win32-DeviceManagement-Functions 
    /// </summary>
    public static class Win32DeviceManagement
	{
		/// <summary>
		/// Source: Microsoft
        /// Registers the device or type of device for which a window will receive notifications.
		/// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr h_recipient, IntPtr notification_filter, Int32 flags);
        /// <summary>
        /// Used both to build the notification filter and to check the header of an incoming notice
        /// before its name is read.
        /// </summary>
        public const Int32 DBT_DEVTYP_DEVICEINTERFACE = 5;
        public const Int32 DBT_DEVTYP_HANDLE = 6;
        public const Int32 DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;
        public const Int32 DEVICE_NOTIFY_SERVICE_HANDLE = 1;
        public const Int32 DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        /// <summary>
        /// Source: Microsoft
        /// A device has been removed or added.
        /// NOTE: this corresponds to a value WPARAM that is passed to the Message
        /// </summary>
        public const Int32 DBT_DEVICEARRIVAL = 0x8000;
        /// <summary>
        /// This value and DBT_DEVICEARRIVAL arrive in the WParam of a WM_DEVICECHANGE message.
        /// LParam then points to a DEV_BROADCAST_HDR.
        /// </summary>
        public const Int32 DBT_DEVICEREMOVECOMPLETE = 0x8004;

        /// <summary>
        /// The names the USB monitor compares the WParam of WM_DEVICECHANGE with.
        /// </summary>
        public const Int32 DeviceArrival = DBT_DEVICEARRIVAL;
        public const Int32 DeviceRemovecomplete = DBT_DEVICEREMOVECOMPLETE;

        /// <summary>
        /// Names the event a WM_DEVICECHANGE WParam carries, for the log.
        /// </summary>
        public static string MessageTypeToString(int wparam)
        {
            switch (wparam)
            {
                case 0x0007: return "DBT_DEVNODES_CHANGED";
                case 0x0017: return "DBT_QUERYCHANGECONFIG";
                case 0x0018: return "DBT_CONFIGCHANGED";
                case 0x0019: return "DBT_CONFIGCHANGECANCELED";
                case DBT_DEVICEARRIVAL: return "DBT_DEVICEARRIVAL";
                case 0x8001: return "DBT_DEVICEQUERYREMOVE";
                case 0x8002: return "DBT_DEVICEQUERYREMOVEFAILED";
                case 0x8003: return "DBT_DEVICEREMOVEPENDING";
                case DBT_DEVICEREMOVECOMPLETE: return "DBT_DEVICEREMOVECOMPLETE";
                case 0x8005: return "DBT_DEVICETYPESPECIFIC";
                case 0x8006: return "DBT_CUSTOMEVENT";
                case 0xFFFF: return "DBT_USERDEFINED";
                default: return String.Format("unknown device change event 0x{0:X4}", wparam);
            }
        }

		/// <summary>
		/// Source: Microsoft
        /// All device notifications for this message are sent.
		/// </summary>
        public const Int32 WM_DEVICECHANGE = 537;

        /// <summary>
        /// Source: Microsoft
        /// Return only devices that are currently present in the system.
        /// </summary>
        public const Int32 DIGCF_PRESENT = 0x2;

        /// <summary>
        /// Source: Microsoft
        /// Return devices that support device interfaces for the specified device interface classes.
        /// </summary>
        public const Int32 DIGCF_DEVICEINTERFACE = 0x10;

        /// <summary>
        /// Source: Microsoft
        /// Initialize device info set and obtains the handle to a device information set that
        /// contains requested device information elements for a local computer.
        /// </summary>
        [DllImport(@"setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(ref System.Guid class_guid, IntPtr enumerator, IntPtr hwnd_parent, Int32 flags);

        /// <summary>
        /// cbSize must be set to Marshal.SizeOf of this struct before it is passed to
        /// SetupDiEnumDeviceInterfaces.
        /// </summary>
        public struct SP_DEVICE_INTERFACE_DATA
        {
            public Int32 cbSize;
            public System.Guid InterfaceClassGuid;
            public Int32 Flags;
            public IntPtr Reserved;
        }

        /// <summary>
        /// Source: Microsoft
        /// Enumerates the device interfaces that are contained in a device information set.
        /// </summary>
        [DllImport(@"setupapi.dll", SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInterfaces(IntPtr device_info_set, IntPtr device_info_data, ref System.Guid interface_class_guid, Int32 member_index, ref SP_DEVICE_INTERFACE_DATA device_interface_data);

        [DllImport(@"setupapi.dll", SetLastError = true)]
        public static extern Int32 SetupDiCreateDeviceInfoList(ref System.Guid class_guid, Int32 hwnd_parent);

        /// <summary>
        /// A  DEV_BROADCAST_DEVICEINTERFACE structure contains information
        /// about a class of devices.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class DEV_BROADCAST_DEVICEINTERFACE_1
        {
            /// <summary>
            /// Specifies the size, in bytes, of a DEV_BROADCAST_DEVICEINTERFACE structure.
            /// </summary>
            public Int32 dbcc_size;

            /// <summary>
            ///  Specifies the DBT_DEVTYP_DEVICEINTERFACE device type. This member value determines the type of other structure members.
            /// </summary>
            public Int32 dbcc_devicetype;

            /// <summary>
            /// Reserved; do not use.
            /// </summary>
            public Int32 dbcc_reserved;

            /// <summary>
            /// Specifies one device class in the device interface event notification.
            /// This member uses a GUID structure to specify a device class. For a list
            /// of GUIDs that correspond to each device class
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst = 16)] public byte[] dbcc_classguid;

            /// <summary>
            /// The name of the device.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)] public System.Char[] dbcc_name;
        }

        /// <summary>
        /// A  DEV_BROADCAST_DEVICEINTERFACE structure contains information
        /// about a class of devices.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_DEVICEINTERFACE
        {
            /// <summary>
            /// Specifies the size, in bytes, of a DEV_BROADCAST_DEVICEINTERFACE structure.
            /// </summary>
            public Int32 dbcc_size;

            /// <summary>
            ///  Specifies the DBT_DEVTYP_DEVICEINTERFACE device type. This member value determines the type of other structure members.
            /// </summary>
            public Int32 dbcc_devicetype;

            /// <summary>
            /// Reserved; do not use.
            /// </summary>
            public Int32 dbcc_reserved;

            /// <summary>
            /// Specifies one device class in the device interface event notification.
            /// This member uses a GUID structure to specify a device class. For a list
            /// of GUIDs that correspond to each device class
            /// </summary>
            public System.Guid dbcc_classguid;

            /// <summary>
            /// The name of the device.
            /// </summary>
            public System.Int16 dbcc_name;
        }

        /// <summary>
        /// A DEV_BROADCAST_HDR structure contains information about a device.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_HDR
        {
            /// <summary>
            /// Specifies the size, in bytes, of the DEV_BROADCAST_HDR
            /// structure and any variable-sized members. For information about any
            /// variable-sized members
            /// </summary>
            public int dbch_size;

            /// <summary>
            /// Specifies the device type. 
            /// </summary>
            public int dbch_devicetype;

            /// <summary>
            /// Reserved; do not use.
            /// </summary>
            public int dbch_reserved;
        }

        /// <summary>
        /// Source: Microsoft
        /// Gets the device interface details.
        /// </summary>
        [DllImport(@"setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr device_info_set, ref SP_DEVICE_INTERFACE_DATA device_interface_data, IntPtr device_interface_detail_data, Int32 device_interface_detail_data_size, ref Int32 required_size, IntPtr device_info_data);

        /// <summary>
        /// Source: Microsoft
        /// Removes a device information set and frees all associated memory.
        /// </summary>
        [DllImport(@"setupapi.dll", SetLastError = true)]
        public static extern Int32 SetupDiDestroyDeviceInfoList(IntPtr device_info_set);

        /// <summary>
        /// Source: Microsoft
        /// Closes the handle.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(IntPtr handle);

        /// <summary>
        /// Gets the name of the device as specified from the message.
        /// </summary>
        /// <param name="m">The Message</param>
        /// <returns>Device name</returns>
        public static string DeviceNameFromMessage(Message m)
        {
            try
            {
                int StringSize;
                DEV_BROADCAST_DEVICEINTERFACE_1 DevBroadcast = new DEV_BROADCAST_DEVICEINTERFACE_1();
                DEV_BROADCAST_HDR DevBroadcastHeader = new DEV_BROADCAST_HDR();
                // Only the fixed header is read first, because the device type decides which
                // layout the rest of the notice has.
                Marshal.PtrToStructure(m.LParam, DevBroadcastHeader);
                // Only device-interface notices carry a name. Every other device type falls
                // through and returns null.
                if (DevBroadcastHeader.dbch_devicetype == DBT_DEVTYP_DEVICEINTERFACE)
                {
                    // Removes 32 bytes for the fixed part and halves the rest for two-byte
                    // characters. For example, a size of 100 gives (100 - 32) / 2 = 34 characters.
                    StringSize = (DevBroadcastHeader.dbch_size - 32) / 2;
                    DevBroadcast.dbcc_name = new Char[StringSize + 1];
                    System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, DevBroadcast);
                    // Takes exactly StringSize characters from the start of the name array, so any
                    // trailing terminator is left out.
                    return new string(DevBroadcast.dbcc_name, 0, StringSize);
                }
            }
            catch (System.Exception e)
            {
                // Logged and rethrown, so the caller still sees the original exception.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", e.ToString());
                throw;
            }
            return null;
        }

        /// <summary>
        /// Check for specified Guid-device in system. 
        /// </summary>
        /// <param name="my_guid">Device Guid</param>
        /// <param name="device_path_name">Devcie path</param>
        /// <returns>'True' if the device was found, otherwise 'false'</returns>
        public static bool FindDeviceFromGuid(System.Guid my_guid, ref string[] device_path_name)
        {
            Int32 required_size = 0;
            IntPtr detail_data_buffer = IntPtr.Zero;
            bool found = false;
            IntPtr device_info_set = new IntPtr();
            bool is_last_device = false;
            int count = 0;
            SP_DEVICE_INTERFACE_DATA device_interface_data = new SP_DEVICE_INTERFACE_DATA();
            try
            {
                // Get the device info set of all present devices that have a device interface (DIGCF_DEVICEINTERFACE)
                device_info_set = SetupDiGetClassDevs(ref my_guid, IntPtr.Zero, IntPtr.Zero, DIGCF_DEVICEINTERFACE | DIGCF_PRESENT);
                found = false;
                count = 0;
                // Must be set before the first enumeration call, and the same struct is reused for
                // every index.
                device_interface_data.cbSize = Marshal.SizeOf(device_interface_data);
                do
                {
                    // Interfaces are fetched by zero-based index. The first false return ends the
                    // loop, whether the list is exhausted or the call failed.
                    bool result = SetupDiEnumDeviceInterfaces(device_info_set, IntPtr.Zero, ref my_guid, count, ref device_interface_data);
                    if (!result)
                    {
                        is_last_device = true;
                    }
                    else
                    {
                        // Sizing call with no buffer. Only required_size matters here, and the
                        // result is overwritten by the second call.
                        result = SetupDiGetDeviceInterfaceDetail(device_info_set, ref device_interface_data, IntPtr.Zero, 0, ref required_size, IntPtr.Zero);
                        // Frees the previous device's buffer first, so at most one buffer is
                        // allocated at any time.
                        if (detail_data_buffer != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(detail_data_buffer);
                        }
                        detail_data_buffer = Marshal.AllocHGlobal(required_size);
                        // Writes the cbSize of SP_DEVICE_INTERFACE_DETAIL_DATA, which is its fixed
                        // header size and not the buffer size. On 32-bit it is 4 plus the
                        // character size, giving 6 with two-byte characters. On 64-bit it is 8
                        // because of alignment.
                        Marshal.WriteInt32(detail_data_buffer, System.IntPtr.Size == 4 ? 4 + System.Runtime.InteropServices.Marshal.SystemDefaultCharSize : 8);
                        result = SetupDiGetDeviceInterfaceDetail(device_info_set, ref device_interface_data, detail_data_buffer, required_size, ref required_size, IntPtr.Zero);
                        // The path string starts right after the 4-byte cbSize field.
                        IntPtr pDevicePathName = new System.IntPtr(detail_data_buffer.ToInt64() + 4);
                        // The caller must size device_path_name for every interface found. An
                        // index past its end throws, and the exception is logged and rethrown.
                        device_path_name[count] = Marshal.PtrToStringAuto(pDevicePathName);
                        found = true;
                    }
                    count = count + 1;
                }
                while (is_last_device == false);

                // True when at least one interface was enumerated.
                return found;
            }
            catch (System.Exception e)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", e.ToString());
                throw;
            }
            finally
            {
                // The buffer and the info set are released on both return and exception.
                if(detail_data_buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(detail_data_buffer);
                }
                if(device_info_set != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(device_info_set);
                }
            }
        }

        /// <summary>
        /// Registers a window to receive device notifications for USB-devices of the interface class guid.
        /// </summary>
        /// <param name="form_handle">Handle to the window</param>
        /// <param name="class_guid">Interface class guid</param>
        /// <param name="device_notification_handle">Returns the device notification handle</param>
        /// <param name="handle_is_service">'True' if form_handle is a service status handle</param>
        /// <returns>'True' if the method succeeded, 'false' if it failed</returns>
        public static bool RegisterForDeviceNotifications(IntPtr form_handle, Guid class_guid, ref IntPtr device_notification_handle, bool handle_is_service)
        {
            DEV_BROADCAST_DEVICEINTERFACE DevBroadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
            IntPtr devBroadcastDeviceInterfaceBuffer = IntPtr.Zero;
            Int32 size = 0;
            try
            {
                // Three Int32 fields (12 bytes), a Guid (16) and an Int16 (2) make 30 bytes, which
                // sequential layout pads to 32.
                size = Marshal.SizeOf(DevBroadcastDeviceInterface);
                DevBroadcastDeviceInterface.dbcc_size = size;
                DevBroadcastDeviceInterface.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
                DevBroadcastDeviceInterface.dbcc_reserved = 0;
                DevBroadcastDeviceInterface.dbcc_classguid = class_guid;
                devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(DevBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);
                // With DEVICE_NOTIFY_WINDOW_HANDLE, notices arrive as WM_DEVICECHANGE messages to
                // the window behind form_handle; a service gets them as SERVICE_CONTROL_DEVICEEVENT.
                device_notification_handle = RegisterDeviceNotification(form_handle, devBroadcastDeviceInterfaceBuffer, handle_is_service ? DEVICE_NOTIFY_SERVICE_HANDLE : DEVICE_NOTIFY_WINDOW_HANDLE);
                Marshal.PtrToStructure(devBroadcastDeviceInterfaceBuffer, DevBroadcastDeviceInterface);
                // A non-zero handle means success. It must later be passed to
                // StopReceivingDeviceNotifications.
                if (device_notification_handle != IntPtr.Zero)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Exception e)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", e.ToString());
                throw;
            }
            finally
            {
                // Free the memory
                if (devBroadcastDeviceInterfaceBuffer != IntPtr.Zero)
                {
                    // The filter buffer is freed whether registration succeeded, failed or threw.
                    Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
                }
            }
        }

        /// <summary>
        /// Stops receiving device notification messages for the specified device interface class that was
        /// specified in a previous call to RegisterDeviceNotification
        /// </summary>
        /// <param name="device_notification_handle">Handle to the notification</param>
        public static void StopReceivingDeviceNotifications(IntPtr device_notification_handle)
        {
            try
            {
                // device_notification_handle is the handle returned through
                // RegisterForDeviceNotifications.
                UnregisterDeviceNotification(device_notification_handle);
            }
            catch (System.Exception e)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", e.ToString());
                throw;
            }
        }
	}
}
