using System;

using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// Repräsentation eines Messkanals
	/// Wird unabhängig von der Messwertrepräsentation im Gerät implementiert.
	/// aber immer zusammen für bestimmte Gerätetypen verwendet.
	/// </summary>
    public interface ISensorChannel
    {
	    /// <summary>
	    /// Releases the channel's resources; declared here because the interface does not derive
	    /// from IDisposable.
	    /// </summary>
	    void Dispose();

		#region zusammengefasst in DeviceConfigDialog.UserOffset
		/// <summary>
		/// Definiert ob der Userspecific-Offsetmodus überhaupt im Gerät aktiviert werden kann.
		/// Falls true sind die Werte unten auch belegt.
		/// </summary>
		bool UserOffsetEnabled { get; }

		/// <summary>
		/// Maximaler Offset-Wert, der für einen speziellen Kanalgruppensensortyp eingestellt werden darf
		/// </summary>
		double UserOffsetMax { get; }

		/// <summary>
		/// Minimaler Offset-Wert, der für einen speziellen Kanalgruppensensortyp eingestellt werden darf
		/// </summary>
		double UserOffsetMin { get; }
		#endregion // zusammengefasst in DeviceConfigDialog.UserOffset

	    /// <summary>
	    /// Group configuration this channel belongs to, holding alarm, offset and name settings.
	    /// </summary>
	    ISensorChannelGroupConfigData ChannelGroupConfigData { get; set; }

	    /// <summary>
		/// Textliche Darstellung des Sensortyps für Anzeige in GUI
		/// </summary>
		string SensorTypeDisplayName { get; }

		/// <summary>
		///  	Beschreibung der Sensorkanalgruppe
		/// </summary>
		string SensorGroupDisplayName { get; }

		/// <summary>
		/// 	Text Anzeige für Sensorkanal hinterlegt
		/// </summary>
		string SensorDisplayName { get; }

		/// <summary>
		/// FUeR SMARTLOG NG: für alle anderen ist der Sensordisplayname == Sensordisplaydescription und stammt vom Sensortype
		/// 	Beschreibung des einzelnen Sensorwerts hinterlegt
		/// </summary>
		string SensorDisplayDescription { get; }

	    /// <summary>
	    /// True if the channel configuration was edited and differs from the current values.
	    /// </summary>
	    bool ConfigurationDataChanged { get; }

	    /// <summary>
	    /// Values received from the device for this channel.
	    /// </summary>
	    ISensorValueList SensorValuesFromDevice { get; }

	    /// <summary>
		/// Kanal aktiv - kann unterdrückt sein
	    /// Muss von Kanaldatenquelle (z.B. Logger) geliefert werden
		/// </summary>
		bool IsActive { get; set; }

		/// <summary>
		/// Editiertes Aktivkennung im Konfig-Dialog - wird von anderer verwendet 
		/// Sofern es mehrere Kanäle bestimmter DeviceType-Spec in Liste gibt.
		/// </summary>
		bool EditedIsActive { get; set; }

		/// <summary>
		/// ist IsActive oder EditedIsActive gesetzt
		/// </summary>
		bool ChannelActiveChanged { get; }

		/// <summary>
		/// Ist true falls Kanal in die Gerätekonfiguration nach setzen von IsActive aufgenommen wird
		/// ist zu Beginn immer false, außer geladene Geräte und hat Vorrang vor IsActive.
		/// Muss von Kanaldatenquelle (z.B. Logger) die Eigenschaft IsActive bereitgestellt bekommen.
		/// </summary>
		bool IsConfigActive { get; set; }

		/// <summary>
		/// niedrigster valider physikalischer Messwert für Anzeigeeinheit, hier LoggerSTypeEnum.
		/// </summary>
		double ValMin { get; set; }

		/// <summary>
		/// 	maximal physikalischer Messwert für Anzeigeeinheit
		/// </summary>
		double ValMax { get; set; }

		/// <summary>
		/// Kanalnummer im Gerät
		/// </summary>
		ushort ChannelNr { get; set; }

		/// <summary>
		/// Messkanalgruppenidentifikationsnummer
		/// </summary>
		uint ChannelGroupId { get; set; }

		/// <summary>
		/// Symbolische Repräsentation des Sensotyps im Gerät (innerhalb eines Actilog verschiedene Sensortypen möglich)
		/// </summary>
		ISensorTypeInfo STypeInfo { get; set; }

		/// <summary>
		/// Umrechnungs- und Rundungstypinformationen für Messwerterzeugung, z.B. bei Logger externe Skalierungsfaktoren
		/// </summary>
		IValueTypeInfo ValueType { get; set; }

		/// <summary>
		/// 	eindeutige SG3-Guid
		/// </summary>
		Guid SG3SensorId { get; set; }

		/// <summary>
		/// Copies the current values into the edited values.
		/// </summary>
		void SetEditedValues();
		/// <summary>
		/// Takes the edited values over as current values after a write.
		/// </summary>
		void SetChangedValues();
	    /// <summary>
	    /// True if the channel serves as the source for a calculated channel.
	    /// </summary>
	    bool IsCalcChannelSource();
	    /// <summary>
	    /// True if the channel is itself a calculated channel.
	    /// </summary>
	    bool IsCalcChannel();
	    /// <summary>
	    /// Display text for the channel.
	    /// </summary>
	    string ToString();
	    /// <summary>
	    /// Takes over from source the attributes that are not written with the device
	    /// configuration.
	    /// </summary>
	    void CopyNonStoredAttributes(ISensorChannel source);
		/// <summary>
		/// Saves the channel into directory_name.
		/// </summary>
		bool WriteToDirectory(IProtocolManager protocol_manager, string directory_name);
		/// <summary>
		/// Loads the channel from directory_name.
		/// </summary>
		bool ReadFromDirectory(IProtocolManager protocol_manager, string directory_name);
		/// <summary>
		/// Builds the channel's own directory path below directory_name.
		/// </summary>
		string GetSensorDirectoryName(string directory_name);

	    /// <summary>
	    /// Vergleicht ISensorChannel-Objekte anhand der eindeutigen Sensor-Id-Attribute DeviceType und ChannelNr
	    /// </summary>
	    /// <param name="other"></param>
	    /// <returns></returns>
	    bool Equals(ISensorChannel other);

		/// <summary>
		/// Vergleicht ISensorChannel-Objekte anhand der eindeutigen Sensor-Id-Attribute DeviceType und ChannelNr
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		bool Equals(object obj);

		/// <summary>
		/// Must stay consistent with Equals, which compares DeviceType and ChannelNr.
		/// </summary>
		int GetHashCode();

		/// <summary>
		/// Entscheidet ob compare_sensor der gleiche physikalische Sensor ist
		/// </summary>
		/// <param name="compare_sensor"></param>
		/// <returns></returns>
	    bool IsSamePhysicalSensor(ISensorChannel compare_sensor);

    }

} // end of namespace
