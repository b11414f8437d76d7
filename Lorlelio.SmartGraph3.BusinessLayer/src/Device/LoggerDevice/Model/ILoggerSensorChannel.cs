using System;

using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Model
{
	/// <summary>
	/// Spezifische Attribute eines Loggerkanals
	/// </summary>
    public interface ILoggerSensorChannel: ISensorChannel
    {
		/// <summary>
		/// Anzeigeinformation des Sensortyps im Logger
		/// </summary>
		ILoggerSensorTypeInfo LoggerSTypeInfo { get; }

		/// <summary>
		/// Werthaltungsmodus des Loggerkanals, muss von Loggerkanal bereitgestellt werden
		/// </summary>
		byte ChannelStorageMode { get; }

		/// <summary>
		/// Alarmmodus des Loggerkanals, muss von Loggerkanal bereitgestellt werden
		/// </summary>
		byte AlarmMode { get; }

		/// <summary>
		/// Liest die sensorspezifischen Attribute aus Übertragungspuffer
		/// </summary>
		/// <param name="sensor_pcb"></param>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
        bool ParseFromBuffer(byte sensor_pcb, byte[] buffer, ref ushort offset);

		/// <summary>
		/// Schreibt die sensorspezifischen Attribute in Übergabepuffer
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="offset"></param>
		/// <param name="channel_mode"></param>
		/// <returns></returns>
	   bool WriteToBuffer(byte[] buffer, ref ushort offset, byte channel_mode);

		/// <summary>
		/// Nimmt Messwerte des Loggers im internen Wertformat übergeben, konvertiert ihn in 
		/// physikalischen Wert mit Zeitstempel und speichert den Wert lokal
		/// </summary>
		/// <param name="raw_value"></param>
		/// <param name="meas_ts"></param>
		/// <param name="poll_start_ts">Zeitstempel des Poll-Start im Gerät</param>
		/// <returns></returns>
	   bool AddLoggerFormatedValue(ushort raw_value, DateTime meas_ts, DateTime poll_start_ts);

    }

} // end of namespace
