/*
 * Sensor channel carrying the device's own type name, unit text and measurement and data type
 * bytes; calculated channels set type and unit from an external-sensor config.
 */
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model
{
    public interface IL2PSensorChannel : ISensorChannel
    {
        string DeviceInternalSensorTypeName { get; set; }
        string DeviceInternalUnitString { get; set; }
        byte MeasurementType { get; set; }
        byte DataType { get; set; }

        bool SetCalcChannelSensorTypeAndUnit(IExtSensorConfigAttributes ext_sensor_config);
    }
}
