/*
 * Data-source contracts in three layers. IIPCDataSource offers device and channel lookup, sensor
 * value reads and device updates, mostly addressed by a GUI client. IDataSource adds a change
 * event whose arguments name the device, event type, channels, time span and data name.
 * ISG3DataSource adds raising that event, saving values and device files, and lookups by several
 * kinds of key. Most methods report success as bool and pass results back through ref or out
 * parameters.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model
{
    /// <summary>
    /// Adds only the change event; every data-access member is inherited from IIPCDataSource.
    /// </summary>
    public interface IDataSource : IIPCDataSource
    {
        event DeviceDataChangeEventDelegate DataChangeEvent;
    }

    /// <summary>
    /// The time span is DateTimeOffset here, while InvokeDeviceDataChangeEvent receives the same
    /// times as uint values.
    /// </summary>
    public interface IDeviceDataChangeEventArgs
    {
        Guid DeviceId { get; }
        DeviceEventTypeEnum EventType { get; }
        List<ushort> DeviceChannels { get; }
        DateTimeOffset FirstValueTime { get; }
        DateTimeOffset LastValueTime { get; }
        string DataName { get; }

        ISG3GuiClient Client { get; }
        
    }

    public interface IIPCDataSource
    {
        IDeviceList GetAllDevices(ISG3GuiClient client);
        IDeviceList GetUserDevices(ISG3GuiClient client, ISG3User user);
        IDevice GetDeviceBySG3Id(ISG3GuiClient client, Guid device_id);
        ISensorChannel GetChannelBySG3ChannelId(ISG3GuiClient client, Guid sensor_id);
        /// <summary>
        /// Besides the returned channel, hands a device back through the ref parameter.
        /// </summary>
        ISensorChannel GetChannelAndDeviceBySG3ChannelId(ISG3GuiClient client, Guid sensor_id, ref IDevice device);
        bool DeleteDevice(ISG3GuiClient client, IDevice device);
        /// <summary>
        /// These three take the result time by ref and return bool, so the caller supplies the
        /// variable to be filled.
        /// </summary>
        bool GetFirstValueDateTimeForSensor(ISensorChannel sensor, ref DateTime first_dt);
        bool GetLastValueDateTimeForSensor(ISensorChannel sensor, ref DateTime last_dt);
        bool GetLastValueDateTimeForDevice(IDevice dev, ref DateTime last_dt);
        /// <summary>
        /// This overload takes a client and sensor Guid; ISG3DataSource adds one taking the channel
        /// object and no client.
        /// </summary>
        bool ReadSensorValues(ISG3GuiClient client, Guid sensor_id, out ISensorValueList value_list, DateTime start_date, DateTime end_date);
        void UpdateDevicePollParams(ISG3GuiClient client, IDevice device, bool invoke_change);
        bool SetDevice(ISG3GuiClient client, IDevice device, bool invoke_change);

        IDevice GetDummyDevice();
        ISensorChannel GetDummyChannel();
        void InstallDemoData(ISG3GuiClient client);
    }

    /// <summary>
    /// Lists IIPCDataSource again although IDataSource already inherits it; the resulting member
    /// set is the same either way.
    /// </summary>
    public interface ISG3DataSource : IDataSource, IIPCDataSource
    {
        /// <summary>
        /// The channel list, both times and the file name are optional and default to null or 0, so
        /// a call may give just the client, device and event type.
        /// </summary>
        void InvokeDeviceDataChangeEvent(ISG3GuiClient client, Guid device_guid, DeviceEventTypeEnum event_type, List<ushort> device_channels = null, uint first_val_time = 0, uint last_val_time = 0, string file_name = null);
        bool GetDeviceSensorChannels(IDevice device, string device_dir, ref ISensorChannelList sensor_channel_list);
        bool SetDeviceSensorChannels(ISG3GuiClient client, string device_dir, ISensorChannelList sensor_list);
        bool SaveSensorValues(ISG3GuiClient client, IDevice dev);
        bool ReadSensorValues(ISensorChannel sensor_channel, out ISensorValueList sensor_values, DateTime start_date, DateTime end_date);
        bool GetLastValueForSensor(ISensorChannel sensor, ref ISensorValue last_val);
        /// <summary>
        /// Returns nothing directly; all results come back through its five ref parameters,
        /// including the device itself.
        /// </summary>
        void GetConfiguredDevice(ISG3GuiClient client, ref IDevice connected_device, ref bool config_changed, ref bool is_new, ref bool config_change_raised);
        void UpdateDeviceLastClockSync(ISG3GuiClient client, IDevice device);
        /// <summary>
        /// Unlike the other lookups, this and the next take no client parameter.
        /// </summary>
        IDevice GetDeviceBySG3IdNoLock(Guid device_id);
        ISensorChannel GetChannelBySG3IdNoLock(Guid sensor_id, ref IDevice device);
        IDevice GetDeviceByDeviceSpecificAttributes(ISG3GuiClient client, IDevice device);
        IDevice GetDeviceForSensor(ISG3GuiClient client, Guid sensor_id);
        /// <summary>
        /// Two overloads select the device kind by a runtime Type or by DeviceTypeEnum.
        /// </summary>
        IDevice GetDeviceByDeviceSpecificId(ISG3GuiClient client, ulong device_id, Type dev_type);
        IDevice GetDeviceByDeviceSpecificId(ISG3GuiClient client, ulong device_id, DeviceTypeEnum dev_type);
        string GetDeviceFileLocalName(ISG3GuiClient client, IDevice device, IDeviceFile device_file);
        /// <summary>
        /// Measure times are uint, the same form InvokeDeviceDataChangeEvent accepts.
        /// </summary>
        bool SaveDeviceFile(ISG3GuiClient client, IDevice device, IDeviceFile file, List<ushort> channel_list, uint first_measure_time, uint last_measure_time, bool raise_event);
        bool DeleteDeviceFiles(ISG3GuiClient client, IDevice device);
        void UpdateDeviceLastFileTime(ISG3GuiClient client, IDevice device, IDeviceFile device_file);
        IDeviceList GetEmptyDeviceList();

    }
}
