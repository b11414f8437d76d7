/*
 * Exposes the sensor-type list together with bool-returning methods that read and write the
 * sensor-type config.
 */
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.AppConfig.Model
{
    public interface ISensorTypeConfigProxy
    {
        ISensorTypeList SensorTypeList { get; }

        bool ReadSensorTypeConfig();

        bool WriteSensorTypeConfig();

    }
}
