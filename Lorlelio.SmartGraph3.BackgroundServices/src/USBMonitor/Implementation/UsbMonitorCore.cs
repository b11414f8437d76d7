/*
 * Watches for HID devices being attached and removed, opens a USB connection to each new one, and
 * identifies it before putting it into a USBDeviceList. The constructor registers the given window
 * or service handle for HID device-change notifications. The caller then forwards each
 * notification message to OnDeviceChange, which handles one named device directly, or falls back
 * to ScanDevices to enumerate every attached HID. New connections pass through AddDeviceToList and
 * IdentifyDevice, which sends an info request and reads the reply frame with ReceiveFrame. A
 * device reporting a zero id and zero CRC counts as blank, and NewDeviceNeedsFirmware is raised
 * for it; the finalizer unregisters the notification and drops all subscribers.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using Lorlelio.Communication.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.StringUtils;
using Lorlelio.Communication.Model;
using Lorlelio.Tools.Win32Error;



namespace Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Implementation
{
    #region class UsbMonitorCore 
    internal class UsbMonitorCore
    {
        #region Constructor, Destructor

        #region public UsbMonitorCore(ISG3BackgroundServices sg3_background_services, IntPtr window_or_service_handle, bool handle_is_service)
        /// <summary>
        /// The fields and Handle must be set before RegisterGlobalDeviceChanges, because
        /// registration reads both. A failed registration is only logged, so construction still
        /// succeeds but no change messages arrive.
        /// </summary>
        public UsbMonitorCore(ISG3BackgroundServices sg3_background_services, IntPtr window_or_service_handle, bool handle_is_service)
        {
            m_sg3_background_services = sg3_background_services;
            m_handle_is_service       = handle_is_service;
            Handle                    = window_or_service_handle;
            RegisterGlobalDeviceChanges();
        }
        #endregion

        #region public ~UsbMonitorCore()
        /// <summary>
        /// Runs on the finalizer thread when the object is collected. It unregisters the
        /// notification handle and removes every tracked firmware-event subscriber.
        /// </summary>
        ~UsbMonitorCore()
        {
            UnRegisterGlobalDeviceChanges();
            ClearNewDeviceNeedsFirmwareEvent();
        }
        #endregion

        #endregion

        #region Properties

        #region private IntPtr Handle { set; get; }
        /// <summary>
        /// Set once, from the constructor argument. It is used for notification registration and is
        /// passed to every USBConnection.Open.
        /// </summary>
        private IntPtr Handle { set; get; }
        #endregion

        #endregion

        #region Methods

        #region public void OnDeviceChange(Message m, USBDeviceList device_list, ISG3GuiClient client)
        /// <summary>
        /// LParam may carry the broadcast data from which the device path is read, and WParam gives
        /// the change type. Only arrival and remove-complete lead to any action; other types are at
        /// most logged. A failure while extracting the name is caught on its own, so an arrival
        /// still ends in a rescan. Any other exception is logged and rethrown to the caller.
        /// </summary>
        public void OnDeviceChange(Message m, USBDeviceList device_list, ISG3GuiClient client)
        {
            bool device_found     = false;
            bool device_has_name  = false;
            string device_name    = null;

            try
            {
                //Device change message received
                //Check if message has name of device which was connected or disconnected

                if (m.LParam != IntPtr.Zero)
                {
                    //Message has additional information about which device is affected
                    //Get the device name from the message
                    try
                    {
                        // On failure device_name is null and device_has_name stays false. An
                        // arrival is then handled by a full ScanDevices instead of opening a
                        // single path.
                        device_name = Win32DeviceManagement.DeviceNameFromMessage(m);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.WriteLog(@"{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                        device_name = null;
                    }

                    //Check if the name is not null
                    if (device_name == null)
                    {
                        ErrorLog.WriteLog(@"{0}.{1}(): could not extract name from message {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, m);
                    }
                    else
                    {
                        device_has_name = true;
                    }

                }


                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                {
                    ErrorLog.WriteLog(@"{0}.{1}(): {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, Win32DeviceManagement.MessageTypeToString(m.WParam.ToInt32()));
                }



                //Check which kind of device action has been initiated
                if (m.WParam.ToInt32() == Win32DeviceManagement.DeviceArrival)
                {
                    if (device_has_name)
                    {
                        //Device has been connected
                        //Check whether the device is in the list of known devices
                        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                        {
                            ErrorLog.WriteLog(@"{0}.{1}(): Device {2} has been attached", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, device_name);
                        }

                        //Check if this device is already in the list of known (configured) devices
                        if (device_list.GetDeviceByUSBPathName(device_name) != null)
                        {
                            //Device found in list
                            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                            {
                                ErrorLog.WriteLog(@"{0}.{1}(): attached device found in list !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                            }
                            device_found = true;
                        }

                        if(!device_found)
                        {
                            //Connected device is not in the list of configured devices !
                            //Add the device to the list
                            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                            {
                                ErrorLog.WriteLog(@"{0}.{1}(): attached device NOT found in list !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                            }



                            // A new connection is made for each attempt. If Open fails, the
                            // arrival is dropped without a log entry. No configured list is passed
                            // to AddDeviceToList here, so the device is always identified by a
                            // request frame.
                            USBConnection usb_connection = new USBConnection();
                            IUSBVidPidInfo usb_vid_pid_info = new USBVidPidInfo(m_sg3_background_services.BackgroundSettings.DeviceSettings.AllowTallafenDevices);

                            //Open the connection
                            if (usb_connection.Open(device_name, Handle, m_sg3_background_services.BackgroundSettings.DeviceSettings.LoggerNGTimeout, usb_vid_pid_info, m_handle_is_service))
                            {
                                //Connection opened
                                //Add it to list
                                AddDeviceToList(client, usb_connection, device_list, null);
                            }
                       }
                    }
                    else
                    {
                        //Device with unknown name has been connected
                        //Need to rescan all devices
                        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                        {
                            ErrorLog.WriteLog(@"{0}.{1}(): an unnamed device has been attached - scanning for devices!", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                        }
                        // Every attached HID is enumerated. Paths already in device_list are
                        // skipped there, so only devices not yet listed are added.
                        ScanDevices(client, device_list, null);
                    }

                }
                else if (m.WParam.ToInt32() == Win32DeviceManagement.DeviceRemovecomplete)
                {
                    //Device has been disconnected
                    //Check whether the device is in the list of known devices
                    if (device_has_name)
                    {
                        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                        {
                            ErrorLog.WriteLog(@"{0}.{1}(): Device {2} has been removed", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, device_name);
                        }



                        device_found = false;

                        //Check if this device is already in the list of known (configured) devices
                        USBDevice usb_device = device_list.GetDeviceByUSBPathName(device_name);
                        if (usb_device != null)
                        {
                            //Device found in the list
                            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                            {
                                ErrorLog.WriteLog(@"{0}.{1}(): detached device found in list! Removing !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                            }
                            device_found = true;
                            //Close the connections
                            usb_device.USBConn.CloseHandles();
                        }
                        
                        if(!device_found)
                        {
                            //Device not found in the list
                            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                            {
                                ErrorLog.WriteLog(@"{0}.{1}(): device {2} not found in list !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, device_name);
                            }
                       }
                    }
                    else
                    {
                        //Device has been disconnected
                        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                        {
                            ErrorLog.WriteLog(@"{0}.{1}(): An unnamed/unknown device has been removed.", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(@"{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }
        #endregion

        #region public bool ScanDevices(ISG3GuiClient client, USBDeviceList device_list, USBDeviceList configured_devices)
        /// <summary>
        /// Enumerates all attached HIDs and opens each path. A path that is already listed has its
        /// probe connection closed. A new path is passed to AddDeviceToList together with
        /// configured_devices, so a device known from there is reused without identification. The
        /// method returns true whenever no exception occurs, even if enumeration finds nothing or
        /// no path opens. Exceptions are logged and rethrown.
        /// </summary>
        public bool ScanDevices(ISG3GuiClient client, USBDeviceList device_list, USBDeviceList configured_devices)
        {
            // A fixed array of 512 slots that FindDeviceFromGuid fills in order. Slots after the
            // last path stay null, and the loop stops at the first null or at the end of the
            // array.
            string[] devicePathName = new string[512];
            Guid hidGuid            = Guid.Empty;
            int deviceIndex         = 0;
            string device_name      = null;
            bool device_found       = false;

            try
            {
                //Get the GUID for the device-type 
                Win32Hid.HidD_GetHidGuid(ref hidGuid);

                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                {
                    ErrorLog.WriteLog(@"USBConnectionList.ScanDevices(): GetHIDGuid: {0}", SystemError.LastError2String());
                }


                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                {
                    ErrorLog.WriteLog(@"USBConnectionList.ScanDevices(): GUID for system HIDs: " + hidGuid.ToString());
                }


                // Fill an array with the device path names of all attached HIDs.

                if (Win32DeviceManagement.FindDeviceFromGuid(hidGuid, ref devicePathName))
                {
                    deviceIndex = 0;

                    // Example: with three paths found, indices 0, 1 and 2 are processed, and the
                    // loop ends because slot 3 is null. A path whose Open fails is simply passed
                    // over.
                    do
                    {
                        device_name = devicePathName[deviceIndex];

                        USBConnection usb_connection = new USBConnection();
                        device_found = false;

                        //We retrieve the USB VID and PID for this device so we know later about its class
                        IUSBVidPidInfo usb_vid_pid_info = new USBVidPidInfo(m_sg3_background_services.BackgroundSettings.DeviceSettings.AllowTallafenDevices);

                        //Connect to the device
                        if (usb_connection.Open(device_name, Handle, m_sg3_background_services.BackgroundSettings.DeviceSettings.LoggerNGTimeout, usb_vid_pid_info, m_handle_is_service))
                        {
                            //Check whether the device is in the list of configured devices                            
                            if (device_list.GetDeviceByUSBPathName(device_name) != null)
                            {
                                //Device found in the list of configured devices
                                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                                {
                                    ErrorLog.WriteLog(@"USBConnectionList.ScanDevices(): attached device already found in list !");
                                }
                                device_found = true;
                            }


                            if (!device_found)
                            {
                                //This is a new device, add it to the list
                                AddDeviceToList(client, usb_connection, device_list, configured_devices);

                                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                                {
                                    ErrorLog.WriteLog(@"USBConnectionList.ScanDevices(): new device {0} added to list", device_name);
                                }
                           }
                            else
                            {
                                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                                {
                                    ErrorLog.WriteLog(@"USBConnectionList.ScanDevices(): device {0}  already in list", device_name);
                                }
                                // the listed device keeps its own connection
                                usb_connection.Close();
                            }

                        }

                        //Increment the index
                        deviceIndex++;

                    } while (deviceIndex < devicePathName.Length
                           && devicePathName[deviceIndex] != null);
                    //End while loop
                }

                // Reached whether or not any device was found or added.
                return true;

            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(@"{0}.{1}() exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }
        #endregion

        #region private void AddDeviceToList(ISG3GuiClient client, USBConnection usb_connection, USBDeviceList device_list, USBDeviceList configured_devices)
        /// <summary>
        /// A device found in configured_devices is reused without being identified again. Otherwise
        /// the device is identified first and listed, a blank one too.
        /// </summary>
        private void AddDeviceToList(ISG3GuiClient client, USBConnection usb_connection, USBDeviceList device_list, USBDeviceList configured_devices)
        {
            USBDevice usb_device  = null;
            bool is_blank = false;

            // The configured list is searched by the new connection's DestinationAddress. A match
            // is appended with List.Add directly. That call takes no USBDeviceList lock and does
            // not hook OnCloseConnection; the device keeps whatever connection it already had.
            if (configured_devices != null)
            {
                usb_device = configured_devices.GetDeviceByUSBPathName(usb_connection.DestinationAddress);
                if (usb_device != null)
                {
                    //Device already exists, simply add it
                    device_list.Add(usb_device);
                    // it keeps its own connection: the one just opened for the scan is closed
                    usb_connection.Close();
                    return;
                }
            }

            // A device built around the new connection is identified through a request frame.
            // AddDevice then hooks its close event, so a later disconnect removes it from the
            // list. If identification fails, the connection is closed and the device object is
            // discarded.
            usb_device = new USBDevice(usb_connection);
            if (IdentifyDevice(client, usb_device, ref is_blank))
            {
                // Blank devices are reported through the firmware event and listed too, so a
                // later scan does not report a device that stays plugged in again.
                device_list.AddDevice(usb_device);
            }
            else
            {
                ErrorLog.WriteLog(@"{0}.{1}(): error identifying new device !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                usb_connection.Close();
            }
        }
        #endregion

        #region private bool IdentifyDevice(ISG3GuiClient client, USBDevice usb_device, ref bool is_blank)
        /// <summary>
        /// Sends a device-info request, reads one reply frame, and stores the parsed id and CRC on
        /// usb_device. It returns true for a blank device after raising the firmware event, and for
        /// a configured device whether or not the database knows it. It returns false when the
        /// write fails, no frame arrives, or the reply does not parse. is_blank is reset before the
        /// write, so every false return leaves it false.
        /// </summary>
        private bool IdentifyDevice(ISG3GuiClient client, USBDevice usb_device, ref bool is_blank)
        {

            BinaryFrame frame = null;
            BinaryFrame rx_frame = null;
            ushort device_config_crc;
            ulong device_specific_id;

            // Gets the device infos (at least the device_specific_id)
            frame = new GetDeviceInfoMacAndCRCRequest();

            //Write the frame
            //The connection is automatically closed when the device is disconnected 
            //(frame not transmitted but connection closed)
            is_blank = false;
            if (usb_device.Conn.Write(frame.GetBuffer(), 0, (uint)frame.GetTotalLength()))
            {

                //Frame successfully transmitted
                //Wait for a response

                //The device tells its HW address and config CRC
                if (ReceiveFrame(usb_device.USBConn, out rx_frame))
                {
                    // A frame that does not parse as this response falls through to return false
                    // without a log entry.
                    if (rx_frame.ParseGetDeviceInfoMacAndCRCResponse(out device_specific_id, out device_config_crc))
                    {
                        usb_device.DeviceSpecificId = device_specific_id;
                        usb_device.DeviceConfigCRC  = device_config_crc;

                        //Check whether this is a blank device (== does not have a device-specific ID)
                        is_blank = ((device_specific_id == 0) && (device_config_crc == 0));
                        if (is_blank)
                        {
                            //Raise the event that a new blank device has been found that needs the firmware to be put inside
                            RaiseNewDeviceNeedsFirmwareEvent(usb_device, client);
                            return true;
                        }

                        //It's an already configured device
                        //Try to find the device in the internal (DB) configuration
                        try
                        {
                            IUSBVidPidInfo usb_vid_pid_info = new USBVidPidInfo(m_sg3_background_services.BackgroundSettings.DeviceSettings.AllowTallafenDevices);

                            // The lookup is keyed by the device-specific id and by the device
                            // class that USBVidPidInfo derives from the USB product id.
                            IDevice sg3_device = m_sg3_background_services.DataSource.GetDeviceByDeviceSpecificId(null, device_specific_id, usb_vid_pid_info.GetDeviceClass(usb_device.USBProductID));

                            if (sg3_device != null)
                            {
                                //SG3 database knows this device 
                                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                                {
                                    ErrorLog.WriteLog(@"{0}.{1}(): connected device is ""known""", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                                }
                                usb_device.SG3DeviceId = sg3_device.SG3DeviceId;
                            }
                            else
                            {
                                //Device not registered in SG3
                                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                                {
                                    ErrorLog.WriteLog(@"{0}.{1}(): connected device is new device !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                                }

                                //Try to identify it
                                //So the GUI and other clients know about the new device
                                m_sg3_background_services.DeviceManager.IdentifyDevice(null, usb_device.Conn, false, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.WriteLog(@"{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                        }

                        // Reached even when the database lookup threw, so such a device is still
                        // listed by AddDeviceToList.
                        return true;
                    }
                }
                else
                {
                    ErrorLog.WriteLog(@"{0}.{1}(): could not receive a frame !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }
            }
            return false;
        }
        #endregion

        #region private bool ReceiveFrame(USBConnection usb_connection, out BinaryFrame request)
        /// <summary>
        /// Polls RxAvail every 10 ms until at least 12 bytes, the header size the code assumes, are
        /// waiting, or until GetCommTimeout is reached. The timeout is counted as milliseconds;
        /// with a timeout of 1000, up to 100 polls are made. The bytes available are read, then the
        /// start byte and the version byte at index 1 are checked. The full length is worked out
        /// from the header, and the rest of the frame is requested into a buffer of that size. Any
        /// failure or exception yields false with request set to null.
        /// </summary>
        private bool ReceiveFrame(USBConnection usb_connection, out BinaryFrame request)
        {
            byte[] rx_array;
            uint bytes_read        = 0;
            StringUtility su = new StringUtility();

            uint bytes_available;
            uint total_bytes;
            bool is_new_frame = false;

            byte[] tmp;

            request = null;

            // The answer comes in input reports that the connection collects: wait up to its
            // timeout for a header.
            for (uint waited = 0; (bytes_available = usb_connection.RxAvail()) < 12 && waited < usb_connection.GetCommTimeout(); waited += 10)
            {
                System.Threading.Thread.Sleep(10);
            }

            //Check that at least a header is avalaible
            if (bytes_available < 12)
            {
                ErrorLog.WriteLog(@"{0}.{1}(): less than 12 bytes available to read !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return false;
            }
            // Sized to what has arrived so far. The complete frame length is only known after the
            // header has been parsed.
            rx_array = new byte[bytes_available];

            try
            {
                // bytes_read is filled by this read and carried by reference into the second read
                // below.
                if (!usb_connection.Read(rx_array, bytes_available, ref bytes_read))
                {
                    return false;
                }

                //Everything seems fine
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugUSB))
                {
                    ErrorLog.WriteLog(@"{0}.{1}(): received {2} byte {3} - offset is {4}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, bytes_available, su.HexDump(rx_array, bytes_available), bytes_read);
                }


                //SOH - check whether we have a header here ?
                if (rx_array[0] != (byte)ProtocolChars.SOH)
                {
                    ErrorLog.WriteLog(@"{0}.{1}(): SOH invalid", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                    return false;
                }

                //Check which PDU format we have to read
                switch (rx_array[1])
                {
                    case BinaryFrame.VersionShort:
                        // For a short frame, the single length byte at index 6 plus 12 gives the
                        // total size. Example: rx_array[6] = 20 gives 32 bytes.
                        total_bytes = (uint)(rx_array[6] + 12);
                        is_new_frame = false;
                        break;
                    case BinaryFrame.VersionLong:
                        // For a long frame, the length is a 16-bit value at indices 6 and 7, read
                        // in the platform byte order (little-endian on x86 and x64), plus 13.
                        // Example: bytes 0x2C and 0x01 give 300, so the total is 313. is_new_frame
                        // tells BinaryFrame which layout to use.
                        total_bytes = (uint)(BitConverter.ToUInt16(rx_array, 6) + 12 + 1);
                        is_new_frame = true;
                        break;
                    default:
                        ErrorLog.WriteLog(@"{0}.{1}(): frame version invalid", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                        return false;
                }

                //The announced frame length must cover everything already received
                if (total_bytes < bytes_available || total_bytes < bytes_read)
                {
                    ErrorLog.WriteLog(@"{0}.{1}(): frame length {2} invalid for {3} bytes received", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, total_bytes, bytes_available);
                    return false;
                }

                // The buffer holds the whole announced frame. The bytes already received are
                // placed at its start, and the remainder is requested after them.
                tmp = new byte[total_bytes];
                Buffer.BlockCopy(rx_array, 0, tmp, 0, (int)bytes_available);


                // Asks for the bytes still missing. A frame shorter than its header states is
                // rejected.
                if (!usb_connection.Read(tmp, (total_bytes - bytes_read), ref bytes_read))
                {
                    ErrorLog.WriteLog(@"{0}.{1}(): error reading frame header", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                    return false;
                }

                // tmp is handed to BinaryFrame with the layout flag chosen from the version byte.
                request = new BinaryFrame(tmp, is_new_frame);

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(@"{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                request = null;
                return false;
            }
        }
        #endregion

        #region private bool RegisterGlobalDeviceChanges()
        /// <summary>
        /// Any earlier registration is released first, so repeated calls keep at most one
        /// notification handle. On success the Win32 helper writes the new handle into
        /// m_device_notification_handle by reference. Failures and exceptions are logged and return
        /// false.
        /// </summary>
        private bool RegisterGlobalDeviceChanges()
        {
            Guid hidGuid              = Guid.Empty;
            bool register_result      = false;

            if (m_device_notification_handle != IntPtr.Zero)
            {
                //Handle is already set, unregister first
                UnRegisterGlobalDeviceChanges();
            }

            try
            {
                Win32Hid.HidD_GetHidGuid(ref hidGuid);
                register_result = Win32DeviceManagement.RegisterForDeviceNotifications(Handle,
                                                                           hidGuid,
                                                                           ref m_device_notification_handle,
                                                                           m_handle_is_service);
                if (!register_result)
                {
                    ErrorLog.WriteLog(@"{0}.{1}(): failed to register for device changes !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }

                return register_result;

            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog(@"{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        #endregion

        #region private bool UnRegisterGlobalDeviceChanges()
        /// <summary>
        /// The handle field is reset to zero even when unregistering fails or throws. A second call
        /// then returns false without calling Win32 again.
        /// </summary>
        private bool UnRegisterGlobalDeviceChanges()
        {
            bool unregister_result = false;

            //Check whether we previously registered for device changes
            if (m_device_notification_handle != IntPtr.Zero)
            {
                try
                {
                    unregister_result = Win32DeviceManagement.UnregisterDeviceNotification(m_device_notification_handle);
                    if (!unregister_result)
                    {
                        ErrorLog.WriteLog(@"{0}.{1}(): failed to un-register for device changes !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                    }

                }
                catch (Exception ex)
                {
                    ErrorLog.WriteLog(@"{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, ex);
                }
                
                m_device_notification_handle = IntPtr.Zero;
                return unregister_result;
            }
            return false;
        }
        #endregion


        #region Events

        #region public event NewDeviceNeedsFirmwareEvent NewDeviceNeedsFirmware
        /// <summary>
        /// Each add goes both to the private event and to an ArrayList copy, so
        /// ClearNewDeviceNeedsFirmwareEvent can later remove every subscriber. Adding the same
        /// handler twice stores it twice in both places, and each remove takes out one copy from
        /// each.
        /// </summary>
        public event NewDeviceNeedsFirmwareEvent NewDeviceNeedsFirmware
        {
            add
            {
                //Explcitly add to Delegate list
                InternalNewDeviceNeedsFirmwareEvent += value;
                //Add to local accounting list
                m_new_device_needs_firmware_delegates.Add(value);
            }

            remove
            {
                //Explicitly remove from Delegate list
                InternalNewDeviceNeedsFirmwareEvent -= value;
                //Remove from local accounting list
                m_new_device_needs_firmware_delegates.Remove(value);
            }
        }
        #endregion 

        #region private event NewDeviceNeedsFirmwareEvent InternalNewDeviceNeedsFirmwareEvent
        private event NewDeviceNeedsFirmwareEvent InternalNewDeviceNeedsFirmwareEvent;
        #endregion

        #region private void RaiseNewDeviceNeedsFirmwareEvent(IUSBDevice usb_device)
        /// <summary>
        /// Called synchronously on the thread running IdentifyDevice, before the blank device has
        /// been added to the list. The device is passed both as the sender and inside the arguments
        /// together with the client. With no subscribers, nothing happens.
        /// </summary>
        private void RaiseNewDeviceNeedsFirmwareEvent(IUSBDevice usb_device, ISG3GuiClient client)
        {
            if (InternalNewDeviceNeedsFirmwareEvent != null)
            {
                INewDeviceNeedsFirmwareEventArguments args = new NewDeviceNeedsFirmwareEventArguments(usb_device, client);

                InternalNewDeviceNeedsFirmwareEvent(usb_device, args);
            }
            return;
        }
        #endregion

        #region private void ClearNewDeviceNeedsFirmwareEvent()
        /// <summary>
        /// Unsubscribes every recorded delegate, duplicates included, then empties the record,
        /// leaving the private event with no handlers added through the public accessor.
        /// </summary>
        private void ClearNewDeviceNeedsFirmwareEvent()
        {
            foreach (NewDeviceNeedsFirmwareEvent del in m_new_device_needs_firmware_delegates)
            {
                InternalNewDeviceNeedsFirmwareEvent -= del;
            }
            m_new_device_needs_firmware_delegates.Clear();

        }
        #endregion

        #endregion

        #endregion

        #region readonly Fields
        private readonly ISG3BackgroundServices m_sg3_background_services;
        private readonly bool m_handle_is_service;
        /// <summary>
        /// Mirrors the subscribers of InternalNewDeviceNeedsFirmwareEvent in the order they were
        /// added.
        /// </summary>
        private readonly ArrayList m_new_device_needs_firmware_delegates = new ArrayList();
        #endregion

        #region Fields
        /// <summary>
        /// Zero means no notification registration is currently held. Both
        /// RegisterGlobalDeviceChanges and UnRegisterGlobalDeviceChanges test it.
        /// </summary>
        private IntPtr m_device_notification_handle = IntPtr.Zero;
        #endregion

    }
    #endregion
}
