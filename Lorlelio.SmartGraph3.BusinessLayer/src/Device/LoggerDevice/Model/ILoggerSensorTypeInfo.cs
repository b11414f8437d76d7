using System;

using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Model
{
	/// <summary>
	/// Attribute der Anzeige des Sensortyps im Logger
	/// </summary>
    public interface ILoggerSensorTypeInfo
    {
		/// <summary>
		/// Enumwert Sensortyp im Logger
		/// </summary>
        LoggerSensorTypeEnum LoggerSTypeEnum { get; }

		/// <summary>
		/// Editierter Enum-Wert für die Anzeige der Sensorkonfigurationsdaten im Logger
		/// ist mit LoggerSTypeEnum identisch sofern kein neuer Sensortyp gesetzt wurde
		/// </summary>
		LoggerSensorTypeEnum EditedLoggerSTypeEnum { get; set; }

		/// <summary>
		/// Beschreibung des Loggersensortyps
		/// </summary>
        string LoggerSTypeDescription { get; }

		/// <summary>
		/// PCB-Typ des Sensors im Logger
		/// </summary>
        LoggerSensorPCBEnum LoggerSensorPCB { get; }

		/// <summary>
		/// Textdarstellung des PCB-Typs
		/// </summary>
        string LoggerSensorPcbDescription { get; }

		/// <summary>
		/// Liefert den zugehörigen neutralen SensorTypeEnum zum aktuell eingestellten LoggerSTypeEnum
		/// </summary>
		/// <returns></returns>
		SensorTypeEnum ToSensorType();

		/// <summary>
		/// Stellt anhand interner Werte der EE-Daten des Geräts LoggerSensorTypeEnum und LoggerSensorPCBEnum ein
		/// </summary>
		/// <param name="sensor_type_ee"></param>
		/// <param name="sensor_pcb_ee"></param>
		void SetEESensorType(byte sensor_type_ee, byte sensor_pcb_ee);

		/// <summary>
		/// Ermittelt die physikalische Einheit des aktuell eingestellten Loggersensortyps
		/// </summary>
		/// <returns></returns>
		UnitTypeEnum LoggerSensorTypeToUnit();

		/// <summary>
		/// Erfragt den physikalischen Minimalwert des Typs des aktuell eingestellten Loggersensortyps
		/// </summary>
		/// <returns></returns>
		double GetMinValFromType();

		/// <summary>
		/// Erfragt den physikalischen Minimalwert des Typs des editierten Loggersensortyps
		/// </summary>
		/// <returns></returns>
		double GetMinValFromEditedType();

		/// <summary>
		/// Erfragt den physikalischen Maximalwert des Typs des aktuell eingestellten Loggersensortyps
		/// </summary>
		/// <returns></returns>
		double GetMaxValFromType();

		/// <summary>
		/// Erfragt den physikalischen Maximalwert des Typs des editierten Loggersensortyps
		/// </summary>
		/// <returns></returns>
		double GetMaxValFromEditedType();

	    /// <summary>
	    /// Display text for the logger sensor type.
	    /// </summary>
	    string ToString();
	    /// <summary>
	    /// Equality of two logger sensor type infos; whoever implements it must keep GetHashCode
	    /// consistent, so that equal infos give equal hash codes.
	    /// </summary>
	    bool Equals(ILoggerSensorTypeInfo other);
	    /// <summary>
	    /// Must agree with both Equals overloads, or lookups in hash-based collections fail to find
	    /// equal infos.
	    /// </summary>
	    int GetHashCode();
	    /// <summary>
	    /// Object overload of Equals, declared on the interface so that callers holding only the
	    /// interface still reach the type-specific comparison.
	    /// </summary>
	    bool Equals(object obj);
    }
}
