/*
 * Keeps an in-memory list of devices built from the folders under the data root, and maps each
 * device and sensor to its data, poll-config and daily measurement file paths. GetAllDevices
 * rebuilds the list under a lock and stores it in m_device_list. LoadMeasureFileManager then walks
 * that stored list to register every sensor directory with the measure file manager, so the list
 * must be built first, which is the order Init uses. Path helpers add a trailing backslash to the
 * root fields and create missing folders as they go. Data-change events are raised on a new thread
 * for each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.StopWatch;

namespace Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation
{
    public partial class DataStore : ISG3DataSource
    {
        /// <summary>
        /// Every manager and settings property below reads through this object on each access, so
        /// they return whatever it holds at that moment.
        /// </summary>
        private readonly ISG3BackgroundServices m_sg3_background_services;
        private readonly MeasureFileManager m_measure_file_manager;
        /// <summary>
        /// The public constructor replaces this initial 3 with the configured value; only the
        /// protected constructor keeps it.
        /// </summary>
        private readonly int m_max_device_backup_dirs = 3;
        /// <summary>
        /// Gets a trailing backslash appended in place the first time a device data path is built;
        /// GetAllDevices throws if it is null or empty.
        /// </summary>
        private string m_data_root;
        /// <summary>
        /// Gets a trailing backslash appended in place the first time a poll-config path is built.
        /// </summary>
        private string m_poll_config_root;
        /// <summary>
        /// Replaced in GetAllDevices' finally block with the list just built, which may be partial
        /// after an exception; left unchanged when the list lock cannot be taken.
        /// </summary>
        private IDeviceList m_device_list;

        /// <summary>
        /// Serializes only the setup and start of event threads in InvokeDeviceDataChangeEvent, not
        /// the handlers those threads run.
        /// </summary>
        private readonly CriticalSection m_critical_section_datachange = new CriticalSection("DataChange", 10000,
            DebugFlags.DebugDataStoreLocking);

        /// <summary>
        /// Guards the scan of the data root and the publishing of m_device_list in GetAllDevices.
        /// </summary>
        private readonly CriticalSection m_critical_section_device_list = new CriticalSection("DeviceList", 30000,
            DebugFlags.DebugDataStoreLocking);

        private readonly CriticalSection m_critical_section_channel = new CriticalSection("Channel", 10000,
            DebugFlags.DebugDataStoreLocking);

        /// <summary>
        /// All five sections share the same debug flag, so lock tracing is switched on or off for
        /// them together; this one is given the largest second argument.
        /// </summary>
        private readonly CriticalSection m_critical_section_measure_values = new CriticalSection("MeasureValues", 300000
            , DebugFlags.DebugDataStoreLocking);

        private readonly CriticalSection m_critical_section_device_add_del = new CriticalSection("DeviceAddDel", 30000,
            DebugFlags.DebugDataStoreLocking);

        /// <summary>
        /// Last month folder built by GetSensorDataFileName; a repeated path skips the existence
        /// check. It is shared by all sensors, so alternating sensors re-check each call.
        /// </summary>
        private string m_last_data_dir;

        /// <summary>
        /// Leaves the services object null and only logs, so any member that reaches a manager or
        /// settings through it throws NullReferenceException.
        /// </summary>
        protected DataStore()
        {
            ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                              MethodBase.GetCurrentMethod().Name + "(): !?");
        }

        public DataStore(ISG3BackgroundServices sg3_background_services)
        {
            m_sg3_background_services = sg3_background_services;
            // The settings are read before the protocol manager check, so a null settings chain
            // fails here with NullReferenceException rather than the message below.
            m_max_device_backup_dirs = m_sg3_background_services.BackgroundSettings.DeviceSettings.MaxDeviceBackupDirs;
            // Required before Init because GetAllDevices reports lock timeouts through
            // ProtocolManager and LoadMeasureFileManager passes it to the measure file manager.
            if (sg3_background_services.ProtocolManager == null)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name +
                                  "(): protocol manager not initialized ! must be initialized before dataStore !");
                throw new Exception("protocol manager not initialized ! must be initialized before dataStore !");
            }
            m_measure_file_manager = new MeasureFileManager();
            m_data_root = m_sg3_background_services.BackgroundSettings.ProgramSettings.AppDataPath;
            m_poll_config_root = m_sg3_background_services.BackgroundSettings.ProgramSettings.PollConfigDataPath;
            // Needs m_data_root set above; with an empty AppDataPath, GetAllDevices throws
            // SmartGraphException, Init does not catch it, and construction fails.
            Init();
        }

        private ISG3ProtocolManager ProtocolManager
        {
            get { return m_sg3_background_services.ProtocolManager; }
        }

        private ISG3DeviceManager DeviceManager
        {
            get { return m_sg3_background_services.DeviceManager; }
        }

        private IDeviceStatusSender StatusSender
        {
            // The device manager is returned under a second interface, so status sending goes to
            // the same object as DeviceManager.
            get { return m_sg3_background_services.DeviceManager; }
        }

        private IDeviceSettings DeviceSettings
        {
            get { return m_sg3_background_services.BackgroundSettings.DeviceSettings; }
        }

        public IDeviceList GetEmptyDeviceList()
        {
            return new DeviceList();
        }


        public IDevice GetDummyDevice()
        {
            // Each call creates a new dummy device with the current device settings.
            return new DummyDevice(DeviceSettings);
        }

        public ISensorChannel GetDummyChannel()
        {
            return new LoggerSensorChannel();
        }

        /// <summary>
        /// Device list first, then measure files, because LoadMeasureFileManager iterates the
        /// m_device_list that GetAllDevices stores; both results are also rebuilt from disk here.
        /// </summary>
        public void Init()
        {
            GetAllDevices(null);
            LoadMeasureFileManager(null);
        }

        public event DeviceDataChangeEventDelegate DataChangeEvent;

        /// <summary>
        /// Converts the UTC second counts to offsets, treating 0 as absent: with both times 0 the
        /// args carry DateTimeOffset.MinValue twice. If the lock cannot be taken, the event is
        /// dropped without logging. Otherwise the caller returns before any handler runs.
        /// </summary>
        public void InvokeDeviceDataChangeEvent(ISG3GuiClient client, Guid device_guid, DeviceEventTypeEnum event_type,
            List<UInt16> device_channels = null, uint first_val_time = 0,
            uint last_val_time = 0, string file_name = null)
        {
            if (!m_critical_section_datachange.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                return;
            }
            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStoreLocking))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name +
                                  "(): locked semaphore");
            }
            try
            {
                var dto = new DateTimeCalculator();
                DateTimeOffset first_time;
                // 0 is the marker for no time, so it is never passed to UTC2DateTimeOffset.
                if (first_val_time != 0)
                {
                    first_time = dto.UTC2DateTimeOffset(first_val_time);
                }
                else
                {
                    first_time = DateTimeOffset.MinValue;
                }
                DateTimeOffset last_time;
                if (last_val_time != 0)
                {
                    last_time = dto.UTC2DateTimeOffset(last_val_time);
                }
                else
                {
                    last_time = DateTimeOffset.MinValue;
                }
                var p = new InvokeDeviceDataChangeArgs(client, device_guid, event_type, device_channels,
                    first_time, last_time, file_name);
                // A separate thread per event means handlers for two quick calls may run
                // concurrently or out of order.
                var inv_thread = new Thread(InternalInvokeDeviceDataChangeEvent);
                inv_thread.Name = "InvokeDeviceDataChange";
                inv_thread.Start(p);
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name +
                                  "(): exception {0}", exc.ToString());
            }
            finally
            {
                m_critical_section_datachange.ReleaseSection(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Thread entry point; anything other than InvokeDeviceDataChangeArgs is ignored. Handlers
        /// get a null sender. If one handler throws, the remaining handlers in the multicast list
        /// are not called, and the exception is only logged.
        /// </summary>
        private void InternalInvokeDeviceDataChangeEvent(Object obj)
        {
            try
            {
                if ((obj is InvokeDeviceDataChangeArgs) == false)
                {
                    return;
                }
                var arg = obj as InvokeDeviceDataChangeArgs;
                if (DataChangeEvent != null)
                {
                    DataChangeEvent.Invoke(null,
                        new DeviceDataChangeEventArgs(arg));
                }
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name +
                                  "(): exception {0}", exc.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the file index from scratch by clearing it and then adding each sensor of each
        /// device in m_device_list. Directories are fetched with for_write false, so devices with
        /// id 0 or no sensors are included, and missing folders are created as a side effect. If
        /// m_device_list is still null because the first list lock failed, the foreach throws,
        /// which is logged, and the manager stays empty. Any exception stops the loop and leaves
        /// the manager partly filled.
        /// </summary>
        private void LoadMeasureFileManager(ISG3GuiClient client)
        {
            try
            {
                var sw = new StopWatch();
                m_measure_file_manager.Clear();
                foreach (IDevice dev in m_device_list)
                {
                    var device_dir = GetDeviceDataDirectory(client, dev, false);
                    foreach (ISensorChannel sens in dev.SensorList)
                    {
                        var sens_dir = GetSensorDirectory(client, device_dir, sens);
                        m_measure_file_manager.UpdateFilesForSensor(ProtocolManager, sens.SG3SensorId, sens_dir);
                    }
                }
                // The elapsed time is only written when the data-store debug flag is active.
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                      MethodBase.GetCurrentMethod().Name +
                                      "(): initialized measure file manager after {0} sec", sw.Elapsed);
                }
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name +
                                  "(): exception {0}", exc.ToString());
            }
        }

        /// <summary>
        /// The returned list is dropped; the call matters only because GetAllDevices replaces
        /// m_device_list.
        /// </summary>
        private void RebuildDeviceList(ISG3GuiClient client)
        {
            GetAllDevices(client);
        }

        /// <summary>
        /// Rescans the disk on every call. A null user or an administrator gets the full sorted
        /// list. Any other role gets a new list holding only the devices for which DeviceIsAssigned
        /// is true, in the same order.
        /// </summary>
        public IDeviceList GetUserDevices(ISG3GuiClient client, ISG3User user)
        {
            IDeviceList device_list = GetAllDevices(client);
            if (user == null || user.UserRole.Equals(SG3UserRoleTypeEnum.Administrator))
            {
                return device_list;
            }

            IDeviceList user_list = new DeviceList();
            foreach (IDevice dev in device_list)
            {
                if (user.DeviceIsAssigned(dev.SG3DeviceId))
                {
                    user_list.Add(dev);
                }
            }
            return user_list;
        }

        /// <summary>
        /// Each subdirectory of the data root is handed to the device factory, which adds the
        /// devices it finds to the new list. Poll parameters are then read for each device, and the
        /// list is sorted by SG3 number. If the lock fails, an event is logged through the protocol
        /// manager and an empty list is returned without touching m_device_list.
        /// </summary>
        public IDeviceList GetAllDevices(ISG3GuiClient client)
        {
            var device_list = new DeviceList();
            // Checked before the lock, so this throw happens without the lock held and skips the
            // finally below.
            if (String.IsNullOrEmpty(m_data_root))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name + "(): store not initialized !");
                throw new SmartGraphException(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                              MethodBase.GetCurrentMethod().Name + "():  store not initialized !");
            }

            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name +
                                  "(): called");
            }
            if (!m_critical_section_device_list.LockSection(MethodBase.GetCurrentMethod().Name))
            {
                ProtocolManager.AddEvent(client, true,
                    ElementTypeEnum.System,
                    Guid.Empty, EventTypeEnum.CriticalSectionLockTimeout,
                    SG3ErrorCodeEnum.ErrorLockingCriticalSection,
                    "", "error locking device list",
                    true, true);
                return device_list;
            }
            try
            {
                var device_root_dir = new DirectoryInfo(m_data_root);
                // A missing root is only logged; the empty list is still sorted, returned and
                // stored as m_device_list.
                if (device_root_dir.Exists)
                {
                    foreach (var dev_dir in device_root_dir.GetDirectories())
                    {
                        m_sg3_background_services.DeviceFactory.ReadDeviceList(this, dev_dir, device_list);
                    }
                }
                else
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                      MethodBase.GetCurrentMethod().Name +
                                      "(): data directory does not exist !");
                }
                foreach (IDevice dev in device_list)
                {
                    // for_write true makes the helper return null for devices with id 0 or no
                    // sensors, so those keep whatever poll parameters the factory gave them.
                    var directory_name = GetDevicePollConfigDirectory(client, dev, true);
                    if (!string.IsNullOrEmpty(directory_name))
                    {
                        dev.ReadPollParams(directory_name);
                    }
                }
                device_list.Sort(device_list.CompareDeviceBySG3Nr);
                return device_list;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name + "(): exception {0}", exc.ToString());
                return device_list;
            }
            finally
            {
                // Runs on success and after a caught exception, so a partly read list becomes the
                // stored one, and the lock is released before the final debug log.
                m_device_list = device_list;
                m_critical_section_device_list.ReleaseSection(MethodBase.GetCurrentMethod().Name);
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                      MethodBase.GetCurrentMethod().Name +
                                      "(): done");
                }
            }
        }

        /// <summary>
        /// Builds a two-level path: root plus dev.DirectoryName(), then dev.GetDeviceDirectoryName
        /// applied to that folder, each ending in a backslash. With for_write, devices with id 0 or
        /// no sensor channels get null. A folder that cannot be created is logged and reported, but
        /// its path is still returned, so callers may receive a path that does not exist. Null is
        /// returned for a null device or on any other exception.
        /// </summary>
        private string GetDeviceDataDirectory(ISG3GuiClient client, IDevice dev, bool for_write)
        {
            try
            {
                if (dev == null)
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                      MethodBase.GetCurrentMethod().Name +
                                      "(): device is null !?");
                    return null;
                }
                if (for_write)
                {
                    if (dev.ConfigData.DeviceSpecificId == 0)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                          MethodBase.GetCurrentMethod().Name +
                                          "(): device id is 0 !?");
                        return null;
                    }
                    if (dev.SensorList.Count == 0)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                          MethodBase.GetCurrentMethod().Name +
                                          "(): device without sensor channels !?");
                        return null;
                    }
                }
                // Mutates the field, so the backslash is added once and kept for later calls; a
                // root of C:\Data becomes C:\Data\ for good.
                if (!m_data_root.EndsWith(@"\"))
                {
                    m_data_root = m_data_root + @"\";
                }
                string device_dir = m_data_root + dev.DirectoryName();
                if (!device_dir.EndsWith(@"\"))
                {
                    device_dir = device_dir + @"\";
                }
                if (!Directory.Exists(device_dir))
                {
                    try
                    {
                        Directory.CreateDirectory(device_dir);
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                          MethodBase.GetCurrentMethod().Name +
                                          "()exception {0} creating directory {1}", exc.ToString(), device_dir);
                        ProtocolManager.AddEvent(client, true,
                            ElementTypeEnum.System,
                            Guid.Empty, EventTypeEnum.FileError,
                            SG3ErrorCodeEnum.ErrorCreatingDirectory,
                            device_dir, exc.Message,
                            true, true);
                    }
                }
                // The device decides the second-level name, given the first-level folder it sits
                // in.
                String device_data_dir = dev.GetDeviceDirectoryName(device_dir);
                if (!device_data_dir.EndsWith(@"\"))
                {
                    device_data_dir = device_data_dir + @"\";
                }
                if (!Directory.Exists(device_data_dir))
                {
                    try
                    {
                        Directory.CreateDirectory(device_data_dir);
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                          MethodBase.GetCurrentMethod().Name +
                                          "()exception {0} creating directory {1}", exc.ToString(), device_data_dir);
                        ProtocolManager.AddEvent(client, true,
                            ElementTypeEnum.System,
                            Guid.Empty, EventTypeEnum.FileError,
                            SG3ErrorCodeEnum.ErrorCreatingDirectory,
                            device_data_dir, exc.Message,
                            true, true);
                    }
                }

                return device_data_dir;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name +
                                  "()exception {0} getting/creating directory name", exc.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same two-level scheme and error rules as GetDeviceDataDirectory, but rooted at the
        /// poll-config path, so data and poll settings for one device sit in parallel trees.
        /// </summary>
        private string GetDevicePollConfigDirectory(ISG3GuiClient client, IDevice dev, bool for_write)
        {
            try
            {
                if (dev == null)
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                      MethodBase.GetCurrentMethod().Name +
                                      "(): device is null !?");
                    return null;
                }
                if (for_write)
                {
                    if (dev.ConfigData.DeviceSpecificId == 0)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                          MethodBase.GetCurrentMethod().Name +
                                          "(): device id is 0 !?");
                        return null;
                    }
                    if (dev.SensorList.Count == 0)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                          MethodBase.GetCurrentMethod().Name +
                                          "(): device without sensor channels !?");
                        return null;
                    }
                }
                // Like the data root, the field itself gains the backslash on first use.
                if (!m_poll_config_root.EndsWith(@"\"))
                {
                    m_poll_config_root = m_poll_config_root + @"\";
                }
                string device_dir = m_poll_config_root + dev.DirectoryName();
                if (!device_dir.EndsWith(@"\"))
                {
                    device_dir = device_dir + @"\";
                }
                if (!Directory.Exists(device_dir))
                {
                    try
                    {
                        Directory.CreateDirectory(device_dir);
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                          MethodBase.GetCurrentMethod().Name +
                                          "()exception {0} creating directory {1}", exc.ToString(), device_dir);
                        ProtocolManager.AddEvent(client, true,
                            ElementTypeEnum.System,
                            Guid.Empty, EventTypeEnum.FileError,
                            SG3ErrorCodeEnum.ErrorCreatingDirectory,
                            device_dir, exc.Message,
                            true, true);
                    }
                }
                // Second level is again chosen by the device from the first-level path.
                String poll_config_dir = dev.GetDeviceDirectoryName(device_dir);
                if (!poll_config_dir.EndsWith(@"\"))
                {
                    poll_config_dir = poll_config_dir + @"\";
                }
                if (!Directory.Exists(poll_config_dir))
                {
                    try
                    {
                        Directory.CreateDirectory(poll_config_dir);
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                          MethodBase.GetCurrentMethod().Name +
                                          "()exception {0} creating directory {1}", exc.ToString(), poll_config_dir);
                        ProtocolManager.AddEvent(client, true,
                            ElementTypeEnum.System,
                            Guid.Empty, EventTypeEnum.FileError,
                            SG3ErrorCodeEnum.ErrorCreatingDirectory,
                            poll_config_dir, exc.Message,
                            true, true);
                    }
                }

                return poll_config_dir;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name +
                                  "()exception {0} getting/creating directory name", exc.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null or empty device path, which is what GetDeviceDataDirectory
        /// yields for rejected devices. The sensor picks its folder name from the device path. A
        /// null sensor throws inside the try and also yields null. A creation failure is reported,
        /// but the path is still returned.
        /// </summary>
        private string GetSensorDirectory(ISG3GuiClient client, string device_dir, ISensorChannel sensor)
        {
            try
            {
                if (String.IsNullOrEmpty(device_dir))
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                      MethodBase.GetCurrentMethod().Name +
                                      "(): device_dir is null or empty !?");
                    return null;
                }
                if (!device_dir.EndsWith(@"\"))
                {
                    device_dir = device_dir + @"\";
                }
                // The returned name may lack a trailing backslash, so one is added before the
                // existence check.
                string sensor_dir = sensor.GetSensorDirectoryName(device_dir);
                if (!sensor_dir.EndsWith(@"\"))
                {
                    sensor_dir = sensor_dir + @"\";
                }
                if (!Directory.Exists(sensor_dir))
                {
                    try
                    {
                        Directory.CreateDirectory(sensor_dir);
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                          MethodBase.GetCurrentMethod().Name +
                                          "(): exception {0} creating directory {1}", exc.ToString(), sensor_dir);
                        ProtocolManager.AddEvent(client, true,
                            ElementTypeEnum.System,
                            Guid.Empty, EventTypeEnum.FileError,
                            SG3ErrorCodeEnum.ErrorCreatingDirectory,
                            sensor_dir, exc.Message,
                            true, true);
                    }
                }
                return sensor_dir;
            }
            catch (Exception exc)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                  MethodBase.GetCurrentMethod().Name +
                                  "(): exception {0} optaining directory name", exc.ToString());
                return null;
            }
        }

        /// <summary>
        /// Builds the file path for one day of a sensor as Data\year\month\ under the sensor
        /// folder, with the file named year, month and day plus .bin, all taken from the UTC form
        /// of meas_time. A DateTime of Local or Unspecified kind is converted using the local
        /// offset first, so a late-evening local time can land in the next UTC day's file. A null
        /// sensor_directory throws here, since nothing is caught outside the creation step.
        /// </summary>
        private string GetSensorDataFileName(ISG3GuiClient client, string sensor_directory, DateTime meas_time)
        {
            var datetime = new DateTimeOffset(meas_time);
            if (!sensor_directory.EndsWith(@"\"))
            {
                sensor_directory = sensor_directory + @"\";
            }
            // Year is padded to four digits and month to two, so month 3 becomes folder 03 and
            // sorts correctly.
            string data_dir = String.Format(@"{0}Data\{1:d4}\{2:d2}\", sensor_directory,
                datetime.UtcDateTime.Year, datetime.UtcDateTime.Month);
            // The cache is set before creation is attempted, so the check-and-create step runs
            // only when the computed month folder differs from the previous call.
            if (m_last_data_dir != data_dir)
            {
                m_last_data_dir = data_dir;
                if (!Directory.Exists(data_dir))
                {
                    try
                    {
                        Directory.CreateDirectory(data_dir);
                    }
                    catch (Exception exc)
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." +
                                          MethodBase.GetCurrentMethod().Name +
                                          "()exception {0} creating directory {1}", exc.ToString(), data_dir);
                        ProtocolManager.AddEvent(client, true,
                            ElementTypeEnum.System,
                            Guid.Empty, EventTypeEnum.FileError,
                            SG3ErrorCodeEnum.ErrorCreatingDirectory,
                            data_dir, exc.Message,
                            true, true);
                    }
                }
            }
            // Day is padded like the month, so day 7 of month 3 gives a name ending in 0307.bin
            // after the four-digit year.
            return String.Format(@"{0}{1:d4}{2:d2}{3:d2}.bin", data_dir,
                datetime.UtcDateTime.Year, datetime.UtcDateTime.Month, datetime.UtcDateTime.Day);
        }
    }
}
