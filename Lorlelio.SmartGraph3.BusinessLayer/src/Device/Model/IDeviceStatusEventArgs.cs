using System;

using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
	/// <summary>
	/// Ereignisargumente für Geräteverbindungsstatusinformationen
	/// </summary>
    public interface IDeviceStatusEventArgs
    {
		/// <summary>
		/// Client auf den sich der Status bezieht
		/// </summary>
		ISG3GuiClient Client { get; }

		/// <summary>
		/// Gerät auf das sich der Status bezieht
		/// </summary>
		Guid DeviceId { get; }

		/// <summary>
		/// Zweites Gerät auf das sich der Status bezieht
		/// Im Augenblick nur von komplexen Dialogen ausgelöst, die zwei
		/// Geräte gleichzeitig managen (LoggerUpgrade...)
		/// </summary>
		Guid DeviceId2 { get; }

		/// <summary>
		/// Geräteverbindungsstatus
		/// </summary>
		IDeviceStatus Status { get; }

		/// <summary>
		/// Größe, die immer false sein wird, falls Status.StatusEnum NICHT Idle ist
		/// Falls Idle ist, so macht dieser Wert Angaben darüber, ob das Gerät
		/// regelmäßig abgefragt wird (Autopollgerät) oder mit Einmal-Mal Sprung zum
		/// DataManager-Fenster
		/// </summary>
		bool AutoPollActive { get; }

		/// <summary>
		/// Display text for the event arguments.
		/// </summary>
		string ToString();
    }

} // end of namespace
