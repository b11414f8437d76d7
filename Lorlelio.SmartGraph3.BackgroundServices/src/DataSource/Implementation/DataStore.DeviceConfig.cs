/*
 * Reconciles devices reported by connected hardware with the device configurations kept under the
 * data root, and writes and looks up those devices. GetConfiguredDevice matches an uploaded device
 * against the stored list by device-specific attributes. It merges stored-only attributes and
 * channel data into the uploaded device, assigns GUIDs, device numbers and logger channel numbers,
 * and persists the result through SetDevice. SetDevice writes configuration and poll parameters to
 * the device directory, rebuilds the in-memory list from storage and raises change events. The
 * lookup methods read m_device_list and rebuild it from storage when it is empty or a device is
 * missing; the locked methods take m_critical_section_device_list around list access, and
 * SetDevice takes m_critical_section_device_add_del before it.
 */
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation;
using System;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using System.Reflection;
using Lorlelio.Tools.Locking;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;
using Lorlelio.Tools.Logging;

namespace Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation {
    public partial class DataStore : ISG3DataSource {

        /// <summary>
        /// Resolves an uploaded device against storage. On return connected_device is the stored
        /// instance when nothing changed, or the refreshed list instance after a change or a first
        /// registration. is_new and config_changed report which path ran; config_change_raised is
        /// only ever set to true here, never reset. Any exception inside the try is logged and
        /// swallowed, leaving the ref values as they stood at that point.
        /// </summary>
        public void GetConfiguredDevice(ISG3GuiClient client, ref IDevice connected_device, ref bool config_changed, ref bool is_new, ref bool config_change_raised) {
            // Holds the stored channels of a logger plus any new channels numbered in this call;
            // its Count drives the next logger channel number further down.
            ISensorChannelList orig_sensors = new SensorChannelList();
            if (String.IsNullOrEmpty(m_data_root)) {
                // An uninitialised store is the only failure passed to the caller, and it happens
                // before the try, so no ref value has been touched yet.
                ErrorLog.WriteLog("{0}.{1}(): store not initialized !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                throw new SmartGraphException(String.Format("{0}.{1}():  store not initialized !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name));
            }
            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                ErrorLog.WriteLog("{0}.{1}(): called", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
            }
            try {
                // Loads every stored device first, so the attribute lookup below sees the current
                // storage state.
                GetAllDevices(client);
                // Matching uses device-specific attributes rather than the SG3 GUID; a null result
                // takes the new-device branch below.
                IDevice dev = GetDeviceByDeviceSpecificAttributes(client, connected_device);
                // Both flags are reset before either branch runs; config_change_raised is left as
                // the caller passed it.
                config_changed = false;
                is_new = false;
                if (dev != null) {
                    // .. store orig channels for loggers (logger channels cannot be deleted)
                    if (connected_device is LoggerDevice) {
                        foreach (ISensorChannel ch in dev.SensorList) {
                            orig_sensors.Add(ch);
                        }
                    }
                    // .. merge with current configuration !!!
                    config_changed = connected_device.CompareToDevice(dev);
                    if (config_changed) {
                        // .. must still exist
                        connected_device.CopyNonStoredAttributes(dev);
                        // .. weird stuff - we have to store attributes per sensor channel - we must connect the sensor channels
                        foreach (ISensorChannel newch in connected_device.SensorList) {
                            ISensorChannel origch = null;
                            // Pairs each uploaded channel with its stored counterpart by
                            // device-specific attributes; null means the channel is new to this
                            // device.
                            origch = dev.SensorList.GetSensorByDeviceSpecificAttributes(newch);
                            if (origch != null) {
                                newch.CopyNonStoredAttributes(origch);
                                if (dev is LoggerDevice) {
                                    // Logger channels keep the number they were stored with, so
                                    // existing channel numbering does not shift when the
                                    // configuration is uploaded again.
                                    newch.ChannelNr = origch.ChannelNr;
                                }
                                // Logger channels have no group configuration.
                                if (!(dev is LoggerNGDevice) && newch.ChannelGroupConfigData != null) {
                                    // For every device type except LoggerNG, the stored channel's
                                    // alarm-active flag overrides the uploaded one.
                                    newch.ChannelGroupConfigData.CurrentValues.AlarmActive = origch.ChannelGroupConfigData.AlarmActive;
                                }
                                // ... read only - must still be stored
                                if (!dev.CanWriteConfig && newch.ChannelGroupConfigData != null) {
                                    // A device that cannot take configuration writes keeps these
                                    // five stored group values, replacing whatever the uploaded
                                    // channel carries.
                                    newch.ChannelGroupConfigData.CurrentValues.SensorName = origch.ChannelGroupConfigData.SensorName;
                                    newch.ChannelGroupConfigData.CurrentValues.AlarmHyst = origch.ChannelGroupConfigData.AlarmHyst;
                                    newch.ChannelGroupConfigData.CurrentValues.AlarmMax = origch.ChannelGroupConfigData.AlarmMax;
                                    newch.ChannelGroupConfigData.CurrentValues.AlarmMin = origch.ChannelGroupConfigData.AlarmMin;
                                    newch.ChannelGroupConfigData.CurrentValues.ValOffset = origch.ChannelGroupConfigData.ValOffset;
                                }
                            } else {
                                // ... remember sg3_id assigned to device instance
                                if (newch.SG3SensorId.Equals(System.Guid.Empty)) {                            
                                    // Only channels without a GUID get a new one; a channel that
                                    // already carries an id keeps it.
                                    newch.SG3SensorId = System.Guid.NewGuid();
                                    ErrorLog.WriteLog("{0}.{1}():  assigned new SensorId to [existing] device {2} - new sensor channel {3}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, connected_device, newch);
                                }

                                // .. add new sensor channels for logger device with first free channel number
                                if (dev is LoggerDevice) {
                                    // The number is one past the count of channels known so far.
                                    // Example: four stored logger channels and two new ones give
                                    // the new channels 5 and 6, because each new channel is added
                                    // to orig_sensors right after numbering. orig_sensors is
                                    // filled from storage only when connected_device is a
                                    // LoggerDevice; otherwise counting starts at zero.
                                    newch.ChannelNr = (ushort)(orig_sensors.Count + 1);
                                    orig_sensors.Add(newch);
                                }

                            }
                        }
                        // Runs after the uploaded channels are processed and before the stored
                        // instance is written, so the inactive flags set here reach storage
                        // through the SetDevice call below.
                        foreach (ISensorChannel origch in dev.SensorList) {
                            // .. look for orig channels not longer in config 
                            if (connected_device.SensorList.GetSensorByDeviceSpecificAttributes(origch) == null) {
                                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                                    ErrorLog.WriteLog("{0}.{1}():  sensor channel {2} is no longer in active configuration !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, origch);
                                }
                                // .. logger channels will be deleted on device read !
                                origch.IsConfigActive = false;
                            }
                        }

                        // .. store config
                        SetDevice(client, dev, false);
                        // The stored instance is taken out of the in-memory list before the
                        // uploaded instance is added. This keeps the list from holding two entries
                        // for the same device. The list lock keeps lookups from seeing it mid-change.
                        if (!m_critical_section_device_list.LockSection(MethodBase.GetCurrentMethod().Name)) {
                            // On lock timeout the method returns at once. The stored instance has
                            // already been written, but the list swap, the second write,
                            // config_change_raised and the final refresh are all skipped.
                            ProtocolManager.AddEvent(client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.CriticalSectionLockTimeout, SG3ErrorCodeEnum.ErrorLockingCriticalSection, "", "error locking device list", true, true);
                            return;
                        }
                        try {
                            m_device_list.RemoveDevice(dev);

                            // Gives a device number to an existing device stored without one.
                            // Doing this under the list lock means no other locked list access
                            // falls between GetNextDeviceNr and AddDevice.
                            if (connected_device.SG3DeviceNr == 0) {
                                ErrorLog.WriteLog("{0}.{1}(): existing device without device nr !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                                connected_device.SG3DeviceNr = m_device_list.GetNextDeviceNr();
                            }
                            m_device_list.AddDevice(connected_device);
                        } finally {
                            m_critical_section_device_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);
                        }
                        // Writes the merged uploaded configuration and raises EventTypeDeviceConfigChanged.
                        // SetDevice rebuilds the device list from storage, so the list reflects
                        // what is on disk afterwards.
                        SetDevice(client, connected_device, true);
                        

                        // Set only after the list swap succeeded and the uploaded instance was
                        // passed to SetDevice with invoke_change true.
                        config_change_raised = true;
                    } else {
                        // .. return backend device
                        connected_device = dev;
                    }
                } else {
                    // .. remember device is new
                    is_new = true;
                    // A new device gets a fresh GUID only if it arrives without one; an existing
                    // GUID is kept and logged.
                    if (connected_device.SG3DeviceId.Equals(System.Guid.Empty)) {
                        connected_device.SG3DeviceId = System.Guid.NewGuid();
                        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                            ErrorLog.WriteLog("{0}.{1}():  assigned new DeviceId to new device {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, connected_device);
                        }
                    } else {
                        ErrorLog.WriteLog("{0}.{1}(): new device already has an id !? {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, connected_device);
                    }
                    // Each channel of the new device without a GUID gets one, and logger channels
                    // numbered 0 get the lowest free number.
                    foreach (ISensorChannel newch in connected_device.SensorList) {
                        // ... remember sg3_id assigned to channel instance
                        if (newch.SG3SensorId.Equals(System.Guid.Empty)) {
                            newch.SG3SensorId = System.Guid.NewGuid();
                            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                                ErrorLog.WriteLog("{0}.{1}():  assigned new SensorId to sensor channel of new device {2} sensor {3}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, connected_device.SG3DeviceId, newch);
                            }
                        }

                        // .. add new sensor channels for logger device with first free channel number
                        if (newch.ChannelNr == 0) {
                            if (connected_device is LoggerDevice) {
                                // Every channel of a new logger that has no number gets the
                                // lowest channel number not yet used by the device's channels.
                                ushort nr = 1;
                                bool used = true;
                                // Rescans from the start after each hit, so the result is the
                                // smallest number not in use. Example: channels numbered 1, 2 and
                                // 0 give nr 1 (used), 2 (used), then 3. Channels numbered earlier
                                // in this loop count as used, so two unnumbered channels beside a
                                // channel 2 get 1 and then 3.
                                while (used) {
                                    used = false;
                                    foreach (ISensorChannel ch in connected_device.SensorList) {
                                        if (ch.ChannelNr == nr) {
                                            used = true;
                                            nr++;
                                            break;
                                        }
                                    }
                                }
                                newch.ChannelNr = nr;
                            }
                        }
                    }
                    
                    // The device number is drawn and the device added under one hold of the list
                    // lock. On lock timeout the method returns before the new device is written to
                    // storage.
                    if (!m_critical_section_device_list.LockSection(MethodBase.GetCurrentMethod().Name)) {
                        ProtocolManager.AddEvent(client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.CriticalSectionLockTimeout, SG3ErrorCodeEnum.ErrorLockingCriticalSection, "", "error locking device list", true, true);
                        return;
                    }
                    try {
                        // .. we must generate a new device nr for new devices ....
                        connected_device.SG3DeviceNr = m_device_list.GetNextDeviceNr();
                        m_device_list.AddDevice(connected_device);
                    } finally {
                        m_critical_section_device_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);
                    }
                    // Written with invoke_change true, so a config-changed event follows the first
                    // registration.
                    SetDevice(client, connected_device, true);
                }

                // .. we must update the device again since device id may have changed
                if (config_changed || is_new) {
                    // .. neccessary for deleted devices - attributes may have changed too ...
                    GetAllDevices(client);
                    // Reloads storage and swaps in the list's instance for the device GUID; if the
                    // lookup still finds nothing, connected_device is set to null for the caller.
                    connected_device = GetDeviceBySG3Id(client, connected_device.SG3DeviceId);
                }
            } catch (Exception x) {
                // An exception stops the merge midway; whatever was already written or changed
                // stays as it is.
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, x.ToString());
            } finally {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                    ErrorLog.WriteLog("{0}.{1}(): done", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Returns false without writing for a null device, a zero device-specific id, no channels
        /// or no directory; it throws only when the store is not initialised. Locks are taken
        /// add/del first, then list. The list lock covers only the file writes; the rebuild and the
        /// events run under the add/del lock alone.
        /// </summary>
        public bool SetDevice(ISG3GuiClient client, IDevice device, bool invoke_change) {
            if (String.IsNullOrEmpty(m_data_root)) {
                ErrorLog.WriteLog("{0}.{1}(): store not initialized !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                throw new SmartGraphException(String.Format("{0}.{1}():  store not initialized !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name));
            }

            if (device == null) {
                ErrorLog.WriteLog("{0}.{1}(): device is null !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return false;
            }
            if (device.ConfigData.DeviceSpecificId == 0) {
                ErrorLog.WriteLog("{0}.{1}(): device specific id is 0 !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return false;
            }
            if (device.SensorList.Count == 0) {
                ErrorLog.WriteLog("{0}.{1}(): device without sensor channels !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return false;
            }
            // The directory is resolved before any lock is taken; an empty result stops the write.
            string dir = GetDeviceDataDirectory(client, device, true);
            if (String.IsNullOrEmpty(dir)) {
                ErrorLog.WriteLog("{0}.{1}(): error getting directory for device !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return false;
            }
            // Serialises the whole write, rebuild and event sequence against other SetDevice
            // calls; a timeout raises a protocol event and returns false.
            if (!m_critical_section_device_add_del.LockSection(MethodBase.GetCurrentMethod().Name)) {
                ProtocolManager.AddEvent(client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.CriticalSectionLockTimeout, SG3ErrorCodeEnum.ErrorLockingCriticalSection, "", "error locking device list", true, true);
                return false;
            }
            try {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                    ErrorLog.WriteLog("{0}.{1}(): called", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }
                // Held only around the file writes, so locked readers of m_device_list wait only
                // while configuration files change.
                if (!m_critical_section_device_list.LockSection(MethodBase.GetCurrentMethod().Name)) {
                    ProtocolManager.AddEvent(client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.CriticalSectionLockTimeout, SG3ErrorCodeEnum.ErrorLockingCriticalSection, "", "error locking device list", true, true);
                    return false;
                }
                try {
                    // A failed configuration write returns false; the inner finally still releases
                    // the list lock and the outer finally releases the add/del lock.
                    if (!device.WriteToDirectory(client, DeviceManager, this, dir)) {
                        ErrorLog.WriteLog("{0}.{1}(): error writing device configuration !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                        return false;
                    }
                    // Poll parameters are written only when a poll directory is available, and
                    // their outcome does not affect the return value.
                    string polldir = GetDevicePollConfigDirectory(client, device, true);
                    if (!String.IsNullOrEmpty(polldir)) {
                        device.WritePollParams(polldir);
                    }

                } catch (Exception x) {
                    ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, x.ToString());
                    return false;
                } finally {
                    m_critical_section_device_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);
                }
                // Runs after the list lock is released but still under the add/del lock, so no
                // other SetDevice can write between this write and the rebuild.
                RebuildDeviceList(client);
                if (invoke_change) {
                    // Raised only after the rebuild, so handlers that look the device up find the
                    // freshly loaded list.
                    InvokeDeviceDataChangeEvent(client, device.SG3DeviceId, DeviceEventTypeEnum.EventTypeDeviceConfigChanged, null, 0, 0, null);
                }
                // StatusUnknown is raised to StatusIdle. Any other status is kept.
                device.SetStatus(client, StatusSender, device.Status.StatusEnum == DeviceStatusEnum.StatusUnknown ? DeviceStatusEnum.StatusIdle : device.Status.StatusEnum, 0.0);
                // LoggerNG-family devices get the config-changed event regardless of
                // invoke_change; with invoke_change true they get it twice. A failure here is
                // logged and does not change the true result.
                if (device.IsLoggerNGDeviceFamily) {
                    try {
                        InvokeDeviceDataChangeEvent(client, device.SG3DeviceId, DeviceEventTypeEnum.EventTypeDeviceConfigChanged, null, 0, 0, null);
                    } catch (Exception x) {
                        ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, x.ToString());
                    }

                }
                return true;
            } catch (Exception x) {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, x.ToString());
                return false;
            } finally {
                m_critical_section_device_add_del.ReleaseSection(MethodBase.GetCurrentMethod().Name);
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                    ErrorLog.WriteLog("{0}.{1}(): done", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Checks the device before the store, so a null or incomplete device returns quietly even
        /// when the store is not initialised. Only a valid device with an uninitialised store
        /// throws. The work itself is left to the device's own UpdateDeviceLastClockSync with the
        /// resolved directory.
        /// </summary>
        public void UpdateDeviceLastClockSync(ISG3GuiClient client, IDevice device) {            
            if (device == null) {
                ErrorLog.WriteLog("{0}.{1}(): device is null !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return;
            }
            if (device.ConfigData.DeviceSpecificId == 0) {
                ErrorLog.WriteLog("{0}.{1}(): device specific id is 0 !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return;
            }
            if (device.SensorList.Count == 0) {
                ErrorLog.WriteLog("{0}.{1}(): device without sensor channels !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return;
            }
            if (String.IsNullOrEmpty(m_data_root)) {
                ErrorLog.WriteLog("{0}.{1}(): store not initialized !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                throw new SmartGraphException(String.Format("{0}.{1}():  store not initialized !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name));
            }
            string dir = GetDeviceDataDirectory(client, device, true);
            if (String.IsNullOrEmpty(dir)) {
                ErrorLog.WriteLog("{0}.{1}(): error getting directory for device !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return;
            }
            device.UpdateDeviceLastClockSync(dir);                
        }

        /// <summary>
        /// Takes the edited poll parameters (device dialog) as the current ones, writes them to the
        /// device storage and applies them to the stored device instance.
        /// </summary>
        public void UpdateDevicePollParams(ISG3GuiClient client, IDevice device, bool invoke_change) {            
            // Uses the same guard order as UpdateDeviceLastClockSync: device checks first, then
            // the store, then the directory, whose path is only tested here and not reused.
            if (device == null) {
                ErrorLog.WriteLog("{0}.{1}(): device is null !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return;
            }
            if (device.ConfigData.DeviceSpecificId == 0) {
                ErrorLog.WriteLog("{0}.{1}(): device specific id is 0 !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return;
            }
            if (device.SensorList.Count == 0) {
                ErrorLog.WriteLog("{0}.{1}(): device without sensor channels !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return;
            }
            if (String.IsNullOrEmpty(m_data_root)) {
                ErrorLog.WriteLog("{0}.{1}(): store not initialized !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                throw new SmartGraphException(String.Format("{0}.{1}():  store not initialized !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name));
            }
            if (String.IsNullOrEmpty(GetDeviceDataDirectory(client, device, true))) {
                ErrorLog.WriteLog("{0}.{1}(): error getting directory for device !", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                return;
            }

            // .. update pollrate data on internal structures
            IChangeableDeviceAttributes edited = device.ConfigData.EditedValues, current = device.ConfigData.CurrentValues;
            // Copies seven poll and clock-sync fields from the edited to the current values before
            // WritePollParams runs.
            current.AutoPollActive = edited.AutoPollActive; current.AutoPollInterval = edited.AutoPollInterval;
            current.AutoPollStart = edited.AutoPollStart; current.AutoPollEnd = edited.AutoPollEnd;
            current.AutoPollReadStore = edited.AutoPollReadStore; current.SyncClock = edited.SyncClock; current.SyncClockInterval = edited.SyncClockInterval;
            string polldir = GetDevicePollConfigDirectory(client, device, true);
            if (!String.IsNullOrEmpty(polldir)) {
                device.WritePollParams(polldir);
                
            }
            // The list may hold a different instance for the same GUID; that instance receives the
            // poll settings too, so later lookups see them. When the list holds this very object,
            // nothing more is needed. This lookup may rebuild the list.
            IDevice dev = GetDeviceBySG3Id(client, device.SG3DeviceId);
            if ((dev != null) && (dev != device)) {
                dev.ConfigData.SetPollParams(device.ConfigData);

            }
            // Raises the poll-config event, not the config-changed event that SetDevice uses.
            if (invoke_change) {
                InvokeDeviceDataChangeEvent(client, device.SG3DeviceId, DeviceEventTypeEnum.EventTypeDevicePollConfigChanged, null, 0, 0, null);
            }
            device.SetStatus(client, StatusSender, device.Status.StatusEnum == DeviceStatusEnum.StatusUnknown ? DeviceStatusEnum.StatusIdle : device.Status.StatusEnum, 0.0);
        }


        /// <summary>
        /// Loads lazily: an empty or missing list is rebuilt first, and a miss triggers one more
        /// rebuild and retry, so a device written to storage since the last rebuild can still be
        /// found. Returns null on lock timeout, on a miss after the retry, or on an exception; the
        /// list lock is held across the rebuilds.
        /// </summary>
        public IDevice GetDeviceBySG3Id(ISG3GuiClient client, Guid device_id) {
            if (!m_critical_section_device_list.LockSection(MethodBase.GetCurrentMethod().Name)) {
                ProtocolManager.AddEvent(client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.CriticalSectionLockTimeout, SG3ErrorCodeEnum.ErrorLockingCriticalSection, "", "error locking device list", true, true);
                return null;
            }
            try {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                    ErrorLog.WriteLog("{0}.{1}(): called", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }
                if ((m_device_list == null) || (m_device_list.Count == 0)) {
                    RebuildDeviceList(client);
                }
                if (m_device_list != null) {
                    IDevice d = m_device_list.GetDeviceBySG3Id(device_id);
                    if (d == null) {
                        RebuildDeviceList(client);
                        d = m_device_list.GetDeviceBySG3Id(device_id);
                    }
                    return d;
                }
                return null;

            } catch (Exception x) {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, x.ToString());
                return null;
            } finally {
                m_critical_section_device_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                    ErrorLog.WriteLog("{0}.{1}(): done", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Same lookup as GetDeviceBySG3Id, but without the list lock and with a null client for
        /// RebuildDeviceList; callers must serialise access to m_device_list themselves.
        /// </summary>
        public IDevice GetDeviceBySG3IdNoLock(Guid device_id) {
            try {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                    ErrorLog.WriteLog("{0}.{1}(): called", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }
                if ((m_device_list == null) || (m_device_list.Count == 0)) {
                    RebuildDeviceList(null);
                }
                if (m_device_list != null) {
                    IDevice d = m_device_list.GetDeviceBySG3Id(device_id);
                    if (d == null) {
                        RebuildDeviceList(null);
                        d = m_device_list.GetDeviceBySG3Id(device_id);
                    }
                    return d;
                }
                return null;

            } catch (Exception x) {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, x.ToString());
                return null;
            } finally {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                    ErrorLog.WriteLog("{0}.{1}(): done", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// Looks the channel up across all devices. The list is rebuilt only when empty; unlike the
        /// device lookup, a miss returns null without a second rebuild.
        /// </summary>
        public ISensorChannel GetChannelBySG3ChannelId(ISG3GuiClient client, Guid sensor_id) {
            if (!m_critical_section_device_list.LockSection(MethodBase.GetCurrentMethod().Name)) {
                ProtocolManager.AddEvent(client, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.CriticalSectionLockTimeout, SG3ErrorCodeEnum.ErrorLockingCriticalSection, "", "error locking device list", true, true);
                return null;
            }
            try {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                    ErrorLog.WriteLog("{0}.{1}(): called", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }
                if ((m_device_list == null) || (m_device_list.Count == 0)) {
                    RebuildDeviceList(client);
                }
                if (m_device_list != null) {
                    return m_device_list.GetChannelBySG3Id(sensor_id);
                }
                return null;

            } catch (Exception x) {
                ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, x.ToString());
                return null;
            } finally {
                m_critical_section_device_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore)) {
                    ErrorLog.WriteLog("{0}.{1}(): done", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
                }
            }
        }

    }
}
