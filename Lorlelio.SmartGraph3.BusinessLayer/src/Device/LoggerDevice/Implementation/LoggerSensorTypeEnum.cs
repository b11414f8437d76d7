using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation
{
    /// <summary>
    /// Sensortypen im Logger
    /// </summary>
    [Serializable()]
    public enum LoggerSensorTypeEnum
    {
        /// <summary>
        /// Temperatur [°C]
        /// </summary>
        SensorTypeTempC = 1,
        /// <summary>
        /// Temperatur [°F]
        /// </summary>
        SensorTypeTempF = 2,
        /// <summary>
        /// Rel. Luftfeuchte [%]
        /// </summary>
        SensorTypeRelHum = 3,
        /// <summary>
        /// Absolute Luftfeuchte [g/m3]
        /// </summary>
        SensorTypeAbsHum = 4,
        /// <summary>
        /// Taupunkt [°C]
        /// </summary>
        SensorTypeDewpointC = 5,
        /// <summary>
        /// Taupunkt [°F]
        /// </summary>
        SensorTypeDewpointF = 6,
        /// <summary>
        /// Strömungsgeschwindigkeit [m/s]
        /// </summary>
        SensorTypeFlowspeedMS = 7,
        /// <summary>
        /// Luftdruck [hPa]
        /// </summary>
        SensorTypePressurehPa = 8,
        /// <summary>
        /// Erweiterter Luftdruck [hPa]
        /// </summary>
        SensorTypeExtendedPressurehPa = 11,
        /// <summary>
        /// Strömungsgeschwindigkeit [ft/min]
        /// </summary>
        SensorTypeFlowspeedFpm = 12,
        /// <summary>
        /// Wassergehalt [g/kg]
        /// </summary>
        SensorTypeMixingRatioGkg = 13,
        /// <summary>
        /// Wassergehalt [gr/lb]
        /// </summary>
        SensorTypeMixingRatioGrlb = 14,

        // Erweiterte Sensoren Analog
        /// <summary>
        /// Temperatur [°C] (Extended Sensor)
        /// </summary>
        SensorTypeTempCExt = 129,
        /// <summary>
        /// Temperatur [°F] (Extended Sensor)
        /// </summary>
        SensorTypeTempFExt = 130,
        /// <summary>
        /// Rel. Luftfeuchte [%] (Extended Sensor)
        /// </summary>
        SensorTypeRelHumExt = 131,
        /// <summary>
        /// Absolute Luftfeuchte [g/m3] (Extended Sensor)
        /// </summary>
        SensorTypeAbsHumExt = 132,
        /// <summary>
        /// Taupunkt [°C] (Extended Sensor)
        /// </summary>
        SensorTypeDewpointCExt = 133,
        /// <summary>
        /// Taupunkt [°F] (Extended Sensor)
        /// </summary>
        SensorTypeDewpointFExt = 134,

        // Erweiterte Sensoren Chip
        /// <summary>
        /// Feuchtemesssonde [%] (Extended Chip Sensor)
        /// </summary>
        SensorTypeBuildingMoistureExt = 137,

        /// <summary>
        /// 	Inactive Logger Sensortype, internal use only
        /// </summary>
        SensorTypeInactive = 0, 
        /// <summary>
        ///  Invalid Logger Sensortype, internal use only
        /// </summary>
        SensorTypeInvalid = 9999
    }

} // end of namespace
