/*
 * Deletes a device's stored data and announces the removal to clients and the event protocol. A
 * null or busy device is refused before anything is locked. The rest runs inside the critical
 * section that device add and delete share, and the finally block always releases it. Sensor
 * measure files and the poll-configuration snapshot are removed only after the device's main data
 * directory was removed.
 */
namespace Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation
{
  using System.Reflection;
  using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
  using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;
  using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
  using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
  using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
  using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
  using Lorlelio.Tools.Logging;

  partial class DataStore
  {
    /// <summary>
    /// Returns true only when the main data directory was found and removed; any other outcome
    /// returns false.
    /// </summary>
    public bool DeleteDevice(ISG3GuiClient client, IDevice device)
    {
      var success = false;
      if (device == null)
      {
        ErrorLog.WriteLog("{0}.{1}(): device is null !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
        return false;
      }

      if (DeviceManager != null)
      {
        // A busy device is refused before taking the lock, so no other add or delete is held up.
        if (DeviceManager.GetDeviceIsBusy(client, device))
        {
          ProtocolManager.AddEvent(client, true, ElementTypeEnum.Device, device.SG3DeviceId, EventTypeEnum.DeviceIsBusy, SG3ErrorCodeEnum.ErrorDeviceIsBusy, "", "", true, true);
          return false;
        }
      }
      else
      {
        // Without a device manager the busy check is skipped and deletion continues.
        ErrorLog.WriteLog("{0}.{1}(): no device manager - can not check if device is busy !?", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
      }

      // If the lock fails, the method returns here, so the finally block never releases a section
      // it did not acquire.
      if (!m_critical_section_device_add_del.LockSection(MethodBase.GetCurrentMethod().Name))
      {
        ProtocolManager.AddEvent(client, true, ElementTypeEnum.Unknown, System.Guid.Empty, EventTypeEnum.CriticalSectionLockTimeout, SG3ErrorCodeEnum.ErrorLockingCriticalSection, "", "error locking device list", true, true);
        return false;
      }
      
      if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
      {
        ErrorLog.WriteLog("{0}.{1}(): called", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
      }
      try
      {
        var dirname = GetDeviceDataDirectory(client, device, false);
        // An empty directory name leaves success false, so sensor files and the poll snapshot are
        // kept.
        if (!string.IsNullOrEmpty(dirname))
        {
          success = this.RemoveDataDir(client, device, dirname);
        }

        if(success)
        {
          // remove measure files
          foreach (var sensor in device.SensorList)
          {
            m_measure_file_manager.DeleteSensor(sensor.SG3SensorId);
          }

          // remove device configuration snap shot
          var poll_conf_dirname = this.GetDevicePollConfigDirectory(client, device, false);
          if (!string.IsNullOrEmpty(poll_conf_dirname))
          {
            // This result is ignored, so a failed snapshot removal still counts as success.
            RemoveDataDir(client, device, poll_conf_dirname);
          }
        }
        // The list is rebuilt while still locked, even when removal failed.
        RebuildDeviceList(client);

        if(success)
        {
          InvokeDeviceDataChangeEvent(client, device.SG3DeviceId, DeviceEventTypeEnum.EventTypeDeviceDeleted, null, 0, 0, null);
          ProtocolManager.AddEvent(client, false, ElementTypeEnum.Device, device.SG3DeviceId, EventTypeEnum.DeviceRemoved, SG3ErrorCodeEnum.NoError, device.ConfigData.DeviceName, device.ConfigData.DeviceDescription, true, true);
        }
      }
      catch (System.Exception exp)
      {
        // Exceptions are swallowed, so success keeps its last value: true if the throw came after
        // RemoveDataDir succeeded.
        ErrorLog.WriteLog("{0}.{1}(): exception {2}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, exp.ToString());
      }
      finally
      {
        m_critical_section_device_add_del.ReleaseSection(MethodBase.GetCurrentMethod().Name);

        if (ErrorLog.IsDebugLevelActive(DebugFlags.DebugDataStore))
        {
          ErrorLog.WriteLog("{0}.{1}(): done", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name);
        }
      }
      
      return success;
    }
  }
}
