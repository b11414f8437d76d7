using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Model
{
	/// <summary>
	/// Interface für einen Eintrag in der Logger-Sensortypentabelle
	/// </summary>
    public interface ILoggerSensorTypeConfigDataEntry
    {
		/// SensorPCB im Logger
		LoggerSensorPCBEnum SensorPCB { get; }

		/// <summary>
		/// Logger sensor type that this table entry pairs with the SensorPCB above; the two
		/// together form one entry of the logger sensor type table.
		/// </summary>
		LoggerSensorTypeEnum LoggerSType { get; }

    }
} // end of namespace
