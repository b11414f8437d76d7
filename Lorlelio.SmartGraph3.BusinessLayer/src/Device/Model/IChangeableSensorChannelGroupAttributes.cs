namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// 	Einstellbare Konfiguration einer Messwertkanal-Gruppe (z.B. AlarmModus hinterlegt)
	/// </summary>
    public interface IChangeableSensorChannelGroupAttributes
    {
		/// <summary>
		/// Alarmierung soll aktiv sein
		/// </summary>
		bool AlarmActive { get; set; }

		/// <summary>
		/// Alarmierung soll (immer) beim Speichermesswert überwacht werden
		/// </summary>
		bool AlarmAtSample { get; set; }

		/// <summary>
		/// Alarm soll bei Messwertunterschreitung des low-Wertes erst auftreten, wenn Messwert-low alarmHyst überschritten ist.
		/// und punkt high alarmHyst unterschritten ist.
		/// </summary>
		double AlarmHyst { get; set; }

		/// <summary>
		/// Alarm soll bei Messwertüberschreitung des high-Wertes ausgelöst werden
		/// </summary>
		double AlarmMax { get; set; }

		/// <summary>
		/// Alarm soll bei Messwertunterschreitung des low-Wertes ausgelöst werden
		/// </summary>
		double AlarmMin { get; set; }

		/// <summary>
		/// Typ der zu verwendenden Empfängergruppe bei Alarm
		/// </summary>
		uint AlarmRecipientGroup { get; set; }

		/// <summary>
		/// Anzahl der im Anzeigewert anzuzeigenden Nachkommastellen
		/// </summary>
		ushort DecimalPlaces { get; set; }

		/// <summary>
		/// Offset zum Originalmesswert für messbezogene Korrekturen
		/// </summary>
		double ValOffset { get; set; }

		/// <summary>
		/// Gerätekanalbeschreibung, kann von Nutzer benannt werden
		/// </summary>
		string SensorDescription { get; set; }

		/// <summary>
		/// Gerätekanalname, kann von Nutzer benannt werden
		/// </summary>
		string SensorName { get; set; }

		/// <summary>
		/// Display-Zeilen-Nummer 
		/// </summary>
		byte AssignedDisplayLineNr { get; set; }
	}

} // end of namespace
