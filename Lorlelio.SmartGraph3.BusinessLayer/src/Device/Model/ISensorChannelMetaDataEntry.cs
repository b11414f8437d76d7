using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// 	Gemessene Sensorgrößenbeschreibung
	/// </summary>
    public interface ISensorChannelMetaDataEntry
    {
		/// <summary>
		/// General sensor type of the measured quantity.
		/// </summary>
		SensorTypeEnum STypeEnum { get; }
		/// <summary>
		/// Unit of the measured quantity, stored together with its sensor type.
		/// </summary>
		UnitTypeEnum UTypeEnum { get; }

		/// <summary>
		/// Definiert ob der Userspecific-Offsetmodus überhaupt im Gerät aktiviert werden kann.
		/// Falls true sind die Werte unten auch belegt.
		/// </summary>
		bool UserOffsetEnabled{get;}

		/// <summary>
		/// Minimaler Offset-Wert, der für einen speziellen Kanalgruppensensortyp eingestellt werden darf
		/// </summary>
		double UserOffsetMin { get; }

		/// <summary>
		/// Maximaler Offset-Wert, der für einen speziellen Kanalgruppensensortyp eingestellt werden darf
		/// </summary>
		double UserOffsetMax { get; }
    }

} // end of namespace
