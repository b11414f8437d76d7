/*
 * Builds device objects for two callers: restoring saved devices from per-type folders on disk,
 * and identifying a device freshly attached through a connection. Both paths draw the device
 * settings, data source, device manager and protocol manager from the shared background services
 * object handed to the constructor, reading them through properties on each use. MakeDevice maps a
 * folder name to a device class for the disk path. GetConnectedDevice picks the class from the
 * connection kind and what the device reports, then either reuses a known device or reads its
 * configuration and registers it with the data source.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Lorlelio.Tools.Logging;

using Lorlelio.Communication.Model;
using Lorlelio.Communication.Implementation;

using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;

using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;

using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation;

using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;

using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;

using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;

namespace Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation
{
    public class DeviceFactory : IDeviceFactory
    {
        /// <summary>
        /// Source of every collaborator this factory uses; nothing else is cached, so the
        /// properties below see whatever the services object holds at call time.
        /// </summary>
        private readonly ISG3BackgroundServices m_sg3_background_services = null;

        public DeviceFactory(
            ISG3BackgroundServices sg3_background_services)
        {
            // Not checked for null; a null here surfaces later as a failure inside the property
            // getters.
            m_sg3_background_services = sg3_background_services;
        }

        private IDeviceSettings DeviceSettings
        {
            get { return (m_sg3_background_services.BackgroundSettings.DeviceSettings); }
        }

        private ISG3DeviceManager DeviceManager
        {
            get { return m_sg3_background_services.DeviceManager; }
        }

        private ISG3DataSource DataSource
        {
            get { return m_sg3_background_services.DataSource; }
        }

        private IProtocolManager ProtocolManager
        {
            get { return m_sg3_background_services.ProtocolManager; }
        }

        /// <summary>
        /// Scans every subdirectory of type_dir_info and adds each device that loads and has a
        /// nonzero device specific id to device_list. The name of type_dir_info itself, not the
        /// subfolder, decides the device class, so all devices under one type folder get the same
        /// class.
        /// </summary>
        public void ReadDeviceList(ISG3DataSource data_source, DirectoryInfo type_dir_info, IDeviceList device_list)
        {
            IDevice device;

            foreach (DirectoryInfo device_info in type_dir_info.GetDirectories())
            {
                // Only folders carrying the device prefix are loaded; ".bak" copies and folders
                // already renamed to ".error" by the branch below are skipped, which keeps a
                // corrupt folder from being reported again on every scan.
                if (device_info.Name.StartsWith(Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation.Device.DeviceDirPrefix) == true &&
                   device_info.Name.EndsWith(".bak") == false &&
                   device_info.Name.EndsWith(".error") == false)
                {
                    // A new instance is made for each subfolder, so a device that fails to load
                    // leaves nothing behind. An unknown type folder name yields null and every
                    // subfolder under it is ignored without a log entry.
                    device = MakeDevice(type_dir_info.Name);

                    if (device != null)
                    {       
                        // A device whose directory cannot be read is dropped without a log entry
                        // here.
                        if (device.ReadFromDirectory(data_source, device_info.FullName) == true)
                        {
                            // ... assign missing devicenr ...
                            if (device.SG3DeviceNr == 0)
                            {
                                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + 
                                                 "(): device in directory {0} does not have a DeviceNr !?", 
                                                 device_info.FullName);
                                // The device is kept but given the next number the list hands out,
                                // so it still gets a number instead of keeping zero.
                                device.SG3DeviceNr = device_list.GetNextDeviceNr();
                            }

                            // ... check devicespecific id ...
                            if (device.ConfigData.DeviceSpecificId == 0)
                            {
                                // A zero device specific id means the stored configuration cannot
                                // be matched to hardware; the device is not added and its folder
                                // is moved aside.
                                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + 
                                                 "(): device configuration from directory {0} - no device specific id set !? data directory must be invalid/corrupt !", 
                                                 device_info.FullName);

                                // Raises a system level config file error event with no GUI
                                // client, so the problem is reported beyond the log.
                                ProtocolManager.AddEvent((ISG3GuiClient)null, true,
                                                ElementTypeEnum.System, Guid.Empty, EventTypeEnum.ConfigFileError, SG3ErrorCodeEnum.ErrorFileCorrupt,
                                                device_info.FullName, "invalid device id", true, true);

                                // ... move it ...
                                DateTime date_time = DateTime.Now;
                                // Appends a timestamp and ".error" to the full path, giving
                                // "<folder>_" plus eight date digits and six time digits, a dash,
                                // three millisecond digits, then ".error". The ".error" ending is
                                // what the filter above relies on to skip the folder next time.
                                String new_directory_name = String.Format("{0}_{1:D4}{2:D2}{3:D2}{4:D2}{5:D2}{6:D2}-{7:D3}.error",
                                                                          device_info.FullName,
                                                                          date_time.Year, date_time.Month, date_time.Day,
                                                                          date_time.Hour, date_time.Minute, date_time.Second, date_time.Millisecond);

                                // A failed rename is only logged; the folder keeps its name, so
                                // the same device is reported and retried on the next scan.
                                try
                                {
                                    device_info.MoveTo(new_directory_name);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** " + ex.ToString());
                                }
                            }
                            else
                            {
                                device_list.Add(device);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Case-sensitive exact match of a type folder name to a device class; any other name
        /// returns null. Each device receives the current device settings.
        /// </summary>
        private IDevice MakeDevice(String dir_name)
        {
            if (dir_name == "A1_SDI")
            {
                return new LoggerA1SdiDevice(DeviceSettings);
            }
        
            if (dir_name == "Logger_2c")
            {
                return new Logger_2CDevice(DeviceSettings);
            }
        
            if (dir_name == "Logger_4c")
            {
                return new Logger_4CDevice(DeviceSettings);
            }

            if (dir_name == "Logger_NG")
            {
                return new LoggerNGDevice(DeviceSettings);
            }

            if (dir_name == "Handheld_NG")
            {
                return new HandheldNGDevice(DeviceSettings);
            }

            if (dir_name == "Handheld_XC")
            {
                return new HandheldNGDeviceXC2X(DeviceSettings);
            }

            if (dir_name == "Handheld_XP")
            {
                return new HandheldNGDevice_XP100(DeviceSettings);
            }

            return (null);
        }

        /// <summary>
        /// Identifies the device behind a connection and returns it, or null on any failure. The
        /// three ref flags are passed on to the data source when a configuration is read; only
        /// config_change_raised is reset here, so callers should initialise config_changed and
        /// is_new themselves.
        /// </summary>
        public IDevice GetConnectedDevice(ISG3GuiClient client, IConnection connection,
                                          ref Boolean config_changed, ref Boolean is_new, ref Boolean config_change_raised)
        {
            IDevice device = null;

			if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDeviceManager))
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
			}

            // Cleared up front so a return through the reuse path, a failed read or an exception
            // reports that no change event was raised.
            config_change_raised = false;

            try
            {
                // ... try to get the config data of the device ...
                if (connection is SerialConnection)
                {
                    // A generic logger instance is used only to query the id and type code over
                    // the serial line; the real device object is created from the reported type.
                    LoggerDevice loggerdevice = new LoggerDevice(DeviceSettings);

                    UInt64 device_specific_id = 0;
                    UInt16 device_type = 0;

                    if (loggerdevice.GetDeviceId(connection, ref device_specific_id, ref device_type) == true)
                    {
                        // Reported type code 5 becomes Logger_2CDevice, 40 becomes Logger_4CDevice
                        // and 50 becomes LoggerA1SdiDevice. Any other code throws, which the catch
                        // below turns into a null result.
                        switch (device_type)
                        {
                            case 5:
                            {
                                device = new Logger_2CDevice(DeviceSettings);
                            } break;

                            case 40:
                            {
                                device = new Logger_4CDevice(DeviceSettings);
                            } break;

                            case 50:
                            {
                                device = new LoggerA1SdiDevice(DeviceSettings);
                            } break;

                            default:
                            {
                                throw (new SmartGraphException(String.Format(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): unknown/invalid logger device type {0}", device_type)));
                            }
                        }

                        // The id has to be on the new object before ReadDeviceConfig and before
                        // the data source looks the device up by it.
                        device.ConfigData.DeviceSpecificId = device_specific_id;

                        if (device.ReadDeviceConfig(client, DeviceManager, DataSource, ProtocolManager, connection) == true)
                        {
                            // The data source may replace device with its own configured instance
                            // and sets the three flags.
                            DataSource.GetConfiguredDevice(client, ref device, ref config_changed, ref is_new, ref config_change_raised);
                        }
                        else
                        {
                            device = null;
                        }
                    }
                }
                else
                {
                    if (connection is USBConnection)
                    {
                        USBConnection usb_connection = (USBConnection)connection;

                        // The accepted USB product ids depend on this device setting, so the same
                        // hardware may be accepted or rejected depending on configuration.
                        IUSBVidPidInfo vid_pid_info = new USBVidPidInfo(m_sg3_background_services.BackgroundSettings.DeviceSettings.AllowTallafenDevices);

                        // The device class is picked from the USB product id alone. Which ids are
                        // accepted depends on AllowTallafenDevices.
                        DeviceTypeEnum device_type = vid_pid_info.GetDeviceClass(usb_connection.USBProductID);

                        switch (device_type)
                        {
                            case DeviceTypeEnum.LoggerNGDevice:
                            {
                                device = new LoggerNGDevice(DeviceSettings);
                            } break;

                            case DeviceTypeEnum.HandheldNGDevice:
                            {
                                device = new HandheldNGDevice(DeviceSettings);
                            } break;

                            case DeviceTypeEnum.HandheldNGDeviceXc:
                            {
                                device = new HandheldNGDeviceXC2X(DeviceSettings);
                            } break;

                            case DeviceTypeEnum.HandheldNGDeviceXp:
                            {
                                device = new HandheldNGDevice_XP100(DeviceSettings);
                            } break;

                            default:
                            {
                                // An unrecognised product id throws and so ends in a null result
                                // from the catch below.
                                throw (new SmartGraphException(String.Format(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): unknown/invalid usb product id {0}", usb_connection.USBProductID)));
                            }
                        }
                    }
                    else
                    {
						// Any connection that is neither serial nor USB is treated as a
						// LoggerNGDevice.
						device = new LoggerNGDevice(DeviceSettings);
                    }

                    // ... check if we got a new one ...
                    if (device != null)
                    {
                        UInt64 device_specific_id = 0;
                        UInt16 config_crc = 0;

                        // The non-serial devices report their id and a CRC of their configuration
                        // through the L2P call; if it fails, no device is returned.
                        if (L2PDevice.GetDeviceId(client, ProtocolManager, connection, ref device_specific_id, ref config_crc) == true)
                        {
						    device.ConfigData.DeviceSpecificId = device_specific_id;
						    device.ConfigData.ConfigCRC = config_crc;

                            // Looks for an already known device matching the attributes of the new
                            // object, which now carries the reported id and CRC.
                            IDevice known_device = DataSource.GetDeviceByDeviceSpecificAttributes(client, device);
                            Boolean read_config;

                            if (known_device != null)
                            {
                                // When the stored CRC matches the one just reported, the known
                                // instance is returned as is and no configuration is read, so
                                // GetConfiguredDevice is not called and config_changed and is_new
                                // keep their incoming values. A differing CRC or an unknown device
                                // reads the configuration from the hardware.
                                if (known_device.ConfigData.ConfigCRC != config_crc)
                                {
                                    read_config = true;
                                }
                                else
                                {
                                    read_config = false;
                                    device = known_device;
                                }
                            }
                            else
                            {
                                read_config = true;
                            }

                            if (read_config == true)
                            {
						        // Reading into the freshly created object, not into known_device,
						        // leaves the known device untouched until the data source decides
						        // what to do with the new configuration.
						        if (device.ReadDeviceConfig(client, DeviceManager, DataSource, ProtocolManager, connection) == true)
						        {
							        DataSource.GetConfiguredDevice(client, ref device, ref config_changed, ref is_new, ref config_change_raised);
						        }
						        else
						        {
							        device = null;
						        }
                            }
                        }
                        else
                        {
                            device = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure above, including unknown type codes and product ids, ends here: it
                // is logged and the caller gets null instead of an exception.
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}", ex.ToString());
                device = null;
            }

			if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDeviceManager))
			{
				ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): done");
			}

            return (device);
        }
    }
}
