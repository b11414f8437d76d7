/*
 * Stores and reads per-sensor measurement values as files under a data root, and loads or saves
 * the sensor channel descriptions kept in a device's directory. SaveSensorValues resolves each
 * channel's directory and passes the channel's pending values to WriteSensorValues, which writes
 * them into files named from each value's measure time and then refreshes m_measure_file_manager
 * for that sensor. ReadSensorValues goes through GetSensorValues, which asks the same manager for
 * the files covering a date range and merges their values into one list; first and last value
 * lookups also go to that manager. Channel reads and writes share m_critical_section_channel,
 * while saving and reading values share m_critical_section_measure_values. Every public entry that
 * touches disk throws SmartGraphException while m_data_root is empty, so the store must be
 * initialized first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;

using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

using Lorlelio.Tools.Locking;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.StopWatch;

namespace Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation
{
  public partial class DataStore : ISG3DataSource
  {
    /*****************************************************
     *              WriteSensorValues
     *****************************************************/
    private bool WriteSensorValues(ISG3GuiClient client, Guid sensor_id, string sensor_dir, ISensorValueList sensor_values)
    {
      // Declared outside the try so the catch and the performance logs can name the file of the
      // value being handled; it stays empty until the first value is processed.
      string sensor_file_name = "";
      // One SensorValueFile is reused for the whole list: each WriteSensorValue call gets the
      // target file name, and the finally block closes whatever is still open.
      SensorValueFile sensor_file = new SensorValueFile();
      StopWatch stop_watch = new StopWatch();
      // Counts values for the performance log only; it is reset whenever the file is closed early.
      long count = 0;

      // An empty list returns before the try, so neither the close nor UpdateFilesForSensor in the
      // finally block runs for it.
      if (sensor_values.Count == 0)
        return true;

      try
      {
        // Starting at MinValue means the first value cannot trigger the close branch, which also
        // needs an open file.
        DateTimeOffset last_mdto = DateTimeOffset.MinValue;
        stop_watch.Start();
        //
        //  save all values in list
        foreach (ISensorValue sensor_val in sensor_values)
        {
          count++;
          //
          //  calculate file name
          sensor_file_name = GetSensorDataFileName(client, sensor_dir, sensor_val.MeasureTime);
          //
          //  if file should be closed and reopened
          if ((sensor_val.MeasureDateTimeOffset <= last_mdto) &&
              (sensor_file.IsOpen()))
          {
            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
            {
              ErrorLog.WriteLog("{0}.{1}()wrote {2} values to file {3} after {4}",
                                MethodBase.GetCurrentMethod().DeclaringType,
                                MethodBase.GetCurrentMethod().Name,
                                count,
                                sensor_file_name,
                                stop_watch.Elapsed);
            }
            // The count is reset and the stopwatch started again around the close, so the
            // following log lines time the close and the next run separately.
            count = 0;
            stop_watch.Start();
            sensor_file.CloseFile();
            if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
            {
              ErrorLog.WriteLog("{0}.{1}()closed file {2} after {3} (time change !)",
                                MethodBase.GetCurrentMethod().DeclaringType,
                                MethodBase.GetCurrentMethod().Name,
                                sensor_file_name,
                                stop_watch.Elapsed);
            }
            stop_watch.Start();
          }
          // Updated only after the check, so each value is compared with its immediate
          // predecessor.
          last_mdto = sensor_val.MeasureDateTimeOffset;
          // A failed write stops the remaining values and returns false; the finally block still
          // closes the file and updates the measure file manager.
          if (!sensor_file.WriteSensorValue(ProtocolManager, sensor_file_name, sensor_val))
          {
            return false;
          }
        }
        // Both closing log lines use the file name computed for the last value in the list.
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
        {
          ErrorLog.WriteLog("{0}.{1}()wrote {2} values to file {3} after {4}",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name,
                            count,
                            sensor_file_name,
                            stop_watch.Elapsed);
        }
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
        {
          ErrorLog.WriteLog("{0}.{1}()closed file {2} after {3}",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name,
                            sensor_file_name,
                            stop_watch.Elapsed);
        }
        return true;
      }
      catch (Exception ex)
      {
        // Any exception is logged with the current file name and turned into false, so nothing
        // escapes this method.
        ErrorLog.WriteLog("{0}.{1}()error writing data to file {2} - {3}",
                      MethodBase.GetCurrentMethod().DeclaringType,
                      MethodBase.GetCurrentMethod().Name,
                      sensor_file_name,
                      ex.ToString());
        return false;
      }
      finally
      {
        // Each cleanup step has its own try, so a failing close is only logged and neither changes
        // the return value nor stops the manager update.
        try
        {
          if (sensor_file != null)
          {
            sensor_file.CloseFile();
          }
        }
        catch (Exception ex)
        {
          ErrorLog.WriteLog("{0}.{1}()error closing data file - {2}",
                        MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name,
                        ex.ToString());
        }
        try
        {
          // After every non-empty write the manager is told to update its files for this sensor,
          // which GetSensorDataFiles and the first/last lookups rely on; the update is skipped if
          // no manager is set.
          if (m_measure_file_manager != null)
          {
            m_measure_file_manager.UpdateFilesForSensor(ProtocolManager, sensor_id, sensor_dir);
          }
        }
        catch (Exception ex)
        {
          ErrorLog.WriteLog("{0}.{1}()error updating measure file manager - {2}",
                        MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name,
                        ex.ToString());
        }

      }
    }
    /*****************************************************
     *              GetSensorValues
     *****************************************************/
    private bool GetSensorValues(Guid sensor_id, DateTime start_date, DateTime end_date,
                                 out ISensorValueList reading_values)
    {
      // One reader is reused for all files and closed after each of them.
      SensorValueFile file = new SensorValueFile();
      //
      //  check data root directory
      if (String.IsNullOrEmpty(m_data_root))
      {
        ErrorLog.WriteLog("{0}.{1}(): store not initialized !",
                          MethodBase.GetCurrentMethod().DeclaringType,
                          MethodBase.GetCurrentMethod().Name);
        throw new SmartGraphException("{0}.{1}(): store not initialized !",
                                      MethodBase.GetCurrentMethod().DeclaringType,
                                      MethodBase.GetCurrentMethod().Name);
      }
      // Kept outside the try so the catch can name the file that was being read.
      string file_name = "";
      try
      {
        // The out list is assigned before any reading, so values from every file accumulate in the
        // same list.
        reading_values = new SensorValueList();
        //
        //  get all files from sensor directory
        foreach (FileInfo fi in GetSensorDataFiles(sensor_id, start_date, end_date))
        {
          file_name = fi.FullName;
          // A file that fails to read is logged and skipped; the method still returns true with
          // whatever the other files gave.
          if (!(file.ReadSensorValues(ProtocolManager, fi.FullName, start_date, end_date, reading_values)))
          {
            ErrorLog.WriteLog("{0}.{1}(): error reading values from file {2}",
                              MethodBase.GetCurrentMethod().DeclaringType,
                              MethodBase.GetCurrentMethod().Name,
                              fi.FullName);
          }
          // Closed after each file, including files whose read failed.
          file.CloseFile();
        }
        return true;
      }
      catch (Exception ex)
      {
        ErrorLog.WriteLog("{0}.{1}(): error reading data from file {2} - {3}",
                          MethodBase.GetCurrentMethod().DeclaringType,
                          MethodBase.GetCurrentMethod().Name,
                          file_name,
                          ex.ToString());
        // On an exception the output is replaced by a new empty list, dropping values already read
        // from earlier files, and false is returned.
        file.CloseFile();
        reading_values = new SensorValueList();
        return false;
      }
    }

    /*****************************************************
     *              GetSensorDataFiles
     *****************************************************/

    private List<FileInfo> GetSensorDataFiles(Guid sensor_id, DateTime start_time, DateTime end_time)
    {
      // Requires m_measure_file_manager to be set; a null manager raises a NullReferenceException,
      // which GetSensorValues catches and reports as false.
      return m_measure_file_manager.GetSensorDataFiles(sensor_id, start_time, end_time);
    }

    /*****************************************************
     *              GetDeviceSensorChannels
     *****************************************************/
    public bool GetDeviceSensorChannels(IDevice device, string device_dir, ref ISensorChannelList sensor_channel_list)
    {
      // Only constructs the DirectoryInfo; whether the directory exists is checked later inside
      // the try.
      DirectoryInfo dir = new DirectoryInfo(device_dir);
      if (String.IsNullOrEmpty(m_data_root))
      {
        ErrorLog.WriteLog("{0}.{1}(): store not initialized !",
                          MethodBase.GetCurrentMethod().DeclaringType,
                          MethodBase.GetCurrentMethod().Name);
        throw new SmartGraphException("{0}.{1}():  store not initialized !",
                                        MethodBase.GetCurrentMethod().DeclaringType,
                                        MethodBase.GetCurrentMethod().Name);
      }
      // The caller's list is reused and cleared, or created when null, so a failed lock still
      // leaves the caller with an empty list.
      if (sensor_channel_list == null)
      {
        sensor_channel_list = new SensorChannelList();
      }
      else
      {
        sensor_channel_list.Clear();
      }
      // The lock is taken before the try, so a failed lock returns false without the release in
      // the finally block.
      if (!m_critical_section_channel.LockSection(MethodBase.GetCurrentMethod().Name))
      {
        return false;
      }
      if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
      {
        ErrorLog.WriteLog("{0}.{1}(): called",
                              MethodBase.GetCurrentMethod().DeclaringType,
                              MethodBase.GetCurrentMethod().Name);
      }
      try
      {
        // A missing device directory is not an error: the result is true with an empty list.
        if (dir.Exists)
        {
          ISensorChannel sc;

          foreach (DirectoryInfo sub_dir in dir.GetDirectories())
          {
            // Only subdirectories whose name starts with SensorDirPrefix are read; a channel whose
            // ReadFromDirectory fails is left out without a log entry.
            if (sub_dir.Name.StartsWith(SensorChannel.SensorDirPrefix))
            {
              // Each channel object comes from the device and then fills itself from its
              // subdirectory.
              sc = device.NewSensorChannel();
              if (sc.ReadFromDirectory(ProtocolManager, sub_dir.FullName))
              {
                sensor_channel_list.Add(sc);
              }
            }
          }
          //
          //  sort list according to channel group and number
          sensor_channel_list.Sort(SensorChannel.CompareByChannelGroupAndNr);
        }
        return true;
      }
      catch (Exception ex)
      {
        // After an exception the list may hold the channels read so far, while the method returns
        // false.
        ErrorLog.WriteLog("{0}.{1}(): exception {2}",
                          MethodBase.GetCurrentMethod().DeclaringType,
                          MethodBase.GetCurrentMethod().Name,
                          ex.ToString());
      }
      finally
      {
        m_critical_section_channel.ReleaseSection(MethodBase.GetCurrentMethod().Name);
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
        {
          ErrorLog.WriteLog("{0}.{1}(): done",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name);
        }
      }
      // Reached only when the try block threw.
      return false;
    }

    /********************************************************
     *                SetDeviceSensorChannels 
     ********************************************************/
    public bool SetDeviceSensorChannels(ISG3GuiClient client, string device_dir, ISensorChannelList sensor_list)
    {
      //
      //  check data root directory
      if (String.IsNullOrEmpty(m_data_root))
      {
        ErrorLog.WriteLog("{0}.{1}(): store not initialized !",
                          MethodBase.GetCurrentMethod().DeclaringType,
                          MethodBase.GetCurrentMethod().Name);
        throw new SmartGraphException("{0}.{1}():  store not initialized !",
                                        MethodBase.GetCurrentMethod().DeclaringType,
                                        MethodBase.GetCurrentMethod().Name);
      }
      // Uses the same lock as GetDeviceSensorChannels, so on this store channel directories are
      // not read and written at the same time.
      if (!m_critical_section_channel.LockSection(MethodBase.GetCurrentMethod().Name))
      {
        return false;
      }
      try
      {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
        {
          ErrorLog.WriteLog("{0}.{1}(): called",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name);
        }
        foreach (ISensorChannel sc in sensor_list)
        {
          //
          //  get data dir for sensor ID
          string sensor_dir = GetSensorDirectory(client, device_dir, sc);
          //
          //  if fail, skip sensor
          if (String.IsNullOrEmpty(sensor_dir))
          {
            ErrorLog.WriteLog("{0}.{1}(): error getting directory name for sensor !",
                              MethodBase.GetCurrentMethod().DeclaringType,
                              MethodBase.GetCurrentMethod().Name);
            continue;
          }
          else
          {
            //
            //  else, write sensor information to directory
            if (!(sc.WriteToDirectory(ProtocolManager, sensor_dir)))
            {
              ErrorLog.WriteLog("{0}.{1}(): error writing sensor information to dir {2}",
                                MethodBase.GetCurrentMethod().DeclaringType,
                                MethodBase.GetCurrentMethod().Name,
                                sensor_dir);
              return false;
            }
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        ErrorLog.WriteLog("{0}.{1}(): exception {2}",
                          MethodBase.GetCurrentMethod().DeclaringType,
                          MethodBase.GetCurrentMethod().Name,
                          ex.ToString());
      }
      finally
      {
        m_critical_section_channel.ReleaseSection(MethodBase.GetCurrentMethod().Name);
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
        {
          ErrorLog.WriteLog("{0}.{1}(): done",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name);
        }
      }
      // Reached only when the try block threw.
      return false;
    }

    /*****************************************************
     *          SaveSensorValues
     *****************************************************/
    public bool SaveSensorValues(ISG3GuiClient client, IDevice dev)
    {
      // Times the whole save for the final performance log.
      StopWatch stop_watch = new StopWatch();
      long count = 0;

      stop_watch.Start();
      // Cleared at the very start, even if the method then throws or fails.
      m_last_data_dir = "";
      //
      //  check data root directory
      if (String.IsNullOrEmpty(m_data_root))
      {
        ErrorLog.WriteLog("{0}.{1}(): store not initialized !",
                          MethodBase.GetCurrentMethod().DeclaringType,
                          MethodBase.GetCurrentMethod().Name);
        throw new SmartGraphException("{0}.{1}():  store not initialized !",
                                        MethodBase.GetCurrentMethod().DeclaringType,
                                        MethodBase.GetCurrentMethod().Name);
      }
      // The device directory is resolved before the lock is taken; an empty result fails without
      // locking.
      string dev_dir = GetDeviceDataDirectory(client, dev, true);
      if (String.IsNullOrEmpty(dev_dir))
      {
        ErrorLog.WriteLog("{0}.{1}(): error getting directory for device !",
                          MethodBase.GetCurrentMethod().DeclaringType,
                          MethodBase.GetCurrentMethod().Name);
        return false;
      }
      // Shares its lock with ReadSensorValues, so saving and reading values on this store run one
      // at a time.
      if (!m_critical_section_measure_values.LockSection(MethodBase.GetCurrentMethod().Name))
      {
        return false;
      }
      try
      {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
        {
          ErrorLog.WriteLog("{0}.{1}(): called",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name);
        }
        foreach (ISensorChannel sc in dev.SensorList)
        {
          //
          //  get data dir for sensor ID
          string sensor_dir = GetSensorDirectory(client, dev_dir, sc);
          //
          //  if fail, skip sensor
          if (String.IsNullOrEmpty(sensor_dir))
          {
            // The continue below also skips the Clear, so this channel's values stay pending for a
            // later save.
            ErrorLog.WriteLog("{0}.{1}(): error getting directory name for sensor !",
                              MethodBase.GetCurrentMethod().DeclaringType,
                              MethodBase.GetCurrentMethod().Name);
            continue;
          }
          else
          {
            //
            //  else, write sensor values
            count += sc.SensorValuesFromDevice.Count;
            // A failure returns false at once: earlier channels were already cleared, while this
            // and later channels keep their pending values and no data-change event is raised.
            if (!WriteSensorValues(client, sc.SG3SensorId, sensor_dir, sc.SensorValuesFromDevice))
            {
              return false;
            }
          }
          // remove values from sensor channel value list
          sc.SensorValuesFromDevice.Clear();
        }
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStorePerf))
        {
          ErrorLog.WriteLog("{0}.{1}() wrote {2} measure values after {3}",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name,

                            count,
                            stop_watch.Elapsed);
        }
        // The status is set to StatusProcessingNewData only for the time of the data-change event and is
        // then restored. A status of StatusUnknown is restored as StatusIdle. If the event throws, the
        // catch returns false and the status stays at StatusProcessingNewData.
        DeviceStatusEnum last_st = dev.Status.StatusEnum != DeviceStatusEnum.StatusUnknown ? dev.Status.StatusEnum : DeviceStatusEnum.StatusIdle;
        dev.SetStatus(client, StatusSender, DeviceStatusEnum.StatusProcessingNewData, 0.0);
        // Raised while the measure-value lock is still held, and even when every channel had an
        // empty list.
        InvokeDeviceDataChangeEvent(client, dev.SG3DeviceId, DeviceEventTypeEnum.EventTypeNewDataForDevice, null, 0, 0, null);
        dev.SetStatus(client, StatusSender, last_st, 0.0);
        return true;
      }
      catch (Exception ex)
      {
        // Also catches exceptions thrown by SetStatus or the data-change event.
        ErrorLog.WriteLog("{0}.{1}(): error saving values - {2}",
                          MethodBase.GetCurrentMethod().DeclaringType,
                          MethodBase.GetCurrentMethod().Name,
                          ex.ToString());
        return false;
      }
      finally
      {
        m_critical_section_measure_values.ReleaseSection(MethodBase.GetCurrentMethod().Name);
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
        {
          ErrorLog.WriteLog("{0}.{1}(): done",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /********************************************************
     *                 ReadSensorValues 
     ********************************************************/
    public bool ReadSensorValues(ISG3GuiClient client, Guid sensor_id, out ISensorValueList value_list,
                                 DateTime start_date, DateTime end_date)
    {
      IDevice d = null;
      // Looks up the channel and its device by sensor ID; if either is missing the result is an
      // empty list and false.
      ISensorChannel c = GetChannelAndDeviceBySG3ChannelId(client, sensor_id, ref d);

      if (d == null || c == null)
      {
        value_list = new SensorValueList();
        return false;
      }
      // The device is used only for the null check above.
      return ReadSensorValues(c, out value_list, start_date, end_date);
    }

    public bool ReadSensorValues(ISensorChannel sensor_channel, out ISensorValueList sensor_values, DateTime start_date, DateTime end_date)
    {
      
      // A null channel returns false before the initialization check, so it never throws, even on
      // an uninitialized store.
      if (sensor_channel == null)
      {
        sensor_values = new SensorValueList();
        return false;
      }

      //
      //  check data root directory
      if (String.IsNullOrEmpty(m_data_root))
      {
        ErrorLog.WriteLog("{0}.{1}(): store not initialized !",
                          MethodBase.GetCurrentMethod().DeclaringType,
                          MethodBase.GetCurrentMethod().Name);
        throw new SmartGraphException("{0}.{1}():  store not initialized !",
                                        MethodBase.GetCurrentMethod().DeclaringType,
                                        MethodBase.GetCurrentMethod().Name);
      }
      // If the lock cannot be taken the caller gets an empty list and false.
      if (!m_critical_section_measure_values.LockSection(MethodBase.GetCurrentMethod().Name))
      {
        sensor_values = new SensorValueList();
        return false;
      }

      try
      {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
        {
          ErrorLog.WriteLog("{0}.{1}(): called",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name);
        }
        // GetSensorValues catches its own read errors; this catch handles whatever still escapes
        // it.
        return GetSensorValues(sensor_channel.SG3SensorId, start_date, end_date, out sensor_values);
      }
      catch (Exception ex)
      {
        ErrorLog.WriteLog("{0}.{1}(): error reading values - {2}",
                          MethodBase.GetCurrentMethod().DeclaringType,
                          MethodBase.GetCurrentMethod().Name,
                          ex.ToString());
        sensor_values = new SensorValueList();
        return false;
      }
      finally
      {
        m_critical_section_measure_values.ReleaseSection(MethodBase.GetCurrentMethod().Name);
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
        {
          ErrorLog.WriteLog("{0}.{1}(): done",
                            MethodBase.GetCurrentMethod().DeclaringType,
                            MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /*****************************************************
     *           GetFirstValueDateTimeForSensor    
     *****************************************************/
    public bool GetFirstValueDateTimeForSensor(ISensorChannel sensor, ref DateTime first_dt)
    {
      // A placeholder that is replaced only when a first value exists; on false, first_dt is left
      // as the caller passed it.
      ISensorValue v = new SensorValue();
      //
      if (GetFirstValueForSensor(sensor, ref v))
      {
        first_dt = v.MeasureTime;
        return true;
      }
      return false;
    }

    /*****************************************************
     *           GetFirstValueForSensor    
     *****************************************************/
    private bool GetFirstValueForSensor(ISensorChannel sensor, ref ISensorValue first_val)
    {
      // The manager returns null when it has no value for the sensor, which is reported here as
      // false.
      ISensorValue v = m_measure_file_manager.GetFirstValueForSensor(sensor.SG3SensorId);
      if (v != null)
      {
        first_val = v;
        return true;
      }
      return false;
    }

    /*****************************************************
     *           GetLastValueDateTimeForDevice    
     *****************************************************/
    public bool GetLastValueDateTimeForDevice(IDevice dev, ref DateTime last_dt)
    {
      // MinValue marks that nothing has been found yet; the result is the earliest of the active
      // sensors' last times, so with last values at 10:00 and 09:30 it is 09:30.
      DateTime d = DateTime.MinValue;
      DateTime sensor_last_dt;


      foreach (ISensorChannel sc in dev.SensorList)
      {
        // Inactive sensors and sensors without values are ignored; if none gives a time, false is
        // returned and last_dt is unchanged.
        if (sc.IsActive)
        {
          sensor_last_dt = new DateTime();
          if (GetLastValueDateTimeForSensor(sc, ref sensor_last_dt))
          {
            if (d == DateTime.MinValue)
            {
              d = sensor_last_dt;
            }
            else
            {
              if (sensor_last_dt < d)
              {
                d = sensor_last_dt;
              }
            }
          }
        }
      }
      if (d != DateTime.MinValue)
      {
        last_dt = d;
        return true;
      }
      return false;
    }

    /*****************************************************
     *           GetLastValueDateTimeForSensor    
     *****************************************************/
    public bool GetLastValueDateTimeForSensor(ISensorChannel sensor, ref DateTime last_dt)
    {
      // A placeholder that is replaced only when a last value exists; on false, last_dt keeps its
      // incoming value.
      ISensorValue v = new SensorValue();
      //
      if (GetLastValueForSensor(sensor, ref v))
      {
        last_dt = v.MeasureTime;
        return true;
      }
      return false;
    }

    /*****************************************************
     *           GetLastValueForSensor    
     *****************************************************/
    public bool GetLastValueForSensor(ISensorChannel sensor, ref ISensorValue last_val)
    {
      // The manager returns null when no value is known for the sensor, and last_val is then left
      // unchanged.
      ISensorValue v = m_measure_file_manager.GetLastValueForSensor(sensor.SG3SensorId);
      if (v != null)
      {
        last_val = v;
        return true;
      }
      return false;
    }
  }
}
