using System;

using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// Liste der aktuellen Geräteeinstellungen
	/// Werden nach Geräteaktion nochmals zur kompletten Rücklesung verwendet
	/// </summary>
	public interface IChangeableDeviceAttributes
	{
		/// <summary>
		/// Voreinstellung zu Messintervall bei neuem Gerät in Sekunden
		/// </summary>
		uint SampleInterval { get; set; }

		/// <summary>
		/// Voreinstellung zu Speicherintervall bei neuem Gerät in Messintervalleinheiten
		/// </summary>
		uint StoreInterval { get; set; }

		/// <summary>
		/// True = Geräte-Startpreselection aktiv
		/// </summary>
		bool PreselActive { get; set; }

		/// <summary>
		/// Start der Gerätemessung, falls PreselActive
		/// </summary>
		DateTime PreselStartDateTime { get; set; }

		/// <summary>
		/// true = Stop-Start-Mode sonst StartMode, falls PreSel aktiv
		/// </summary>
		bool StartStopMode { get; set; }

		/// <summary>
		/// Gerätename, kann von Nutzer benannt werden
		/// </summary>
		string DeviceName { get; set; }

		/// <summary>
		/// Gerätebeschreibung, kann von Nutzer benannt werden
		/// </summary>
		string DeviceDescription { get; set; }

		/// <summary>
		/// Gerät soll selbstständig nach Master-Poll-Konfiguration immer wieder abfragen
		/// </summary>
		bool AutoPollActive { get; set; }

		/// <summary>
		/// Intervall der weiteren automatischen Abfragen, wenn AutoPollActive
		/// </summary>
		TimeIVEnum AutoPollInterval { get; set; }

		/// <summary>
		/// Start/StopZeit des Autopollings, wenn AutoPollActive
		/// </summary>
		DateTime AutoPollStart { get; set; }

		/// <summary>
		/// Start/StopZeit des Autopollings, wenn AutoPollActive
		/// </summary>
		DateTime AutoPollEnd { get; set; }

		/// <summary>
		/// Zusätzlich Store.-Wert mit jedem Autopoll lesen und speichern, wenn AutoPollActive
		/// </summary>
		bool AutoPollReadStore { get; set; }

		/// <summary>
		/// Gerätezeit mit Client-Zeit synchronisieren, wenn AutoPollActive
		/// </summary>
		bool SyncClock { get; set; }

		/// <summary>
		/// Intervall der automatischen Zeitsynchronisierung, wenn SyncClock
		/// </summary>
		TimeIVEnum SyncClockInterval { get; set; }

		/// <summary>
		/// Für barometrische Höhenkorrektur des Druckwertes, in m ü. NN
		/// </summary>
	    double LocalAltitude { get; set; }
    }

} // end of namespace
