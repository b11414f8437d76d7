using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
    /// <summary>
    /// Geräteverwalter-interfacespezifische Eigenschaften
    /// </summary>
    public interface ISG3DeviceManager : IDeviceManager, IIPCDeviceManager, IDeviceStatusSender
    {
		/// <summary>
		/// Starte Geraeteverwalter-Thread, im Designer nicht verwenden
		/// </summary>
		void StartDeviceManagerThread();

		/// <summary>
		/// Liest Geräte-Gerätetyp-Identifikationsinformationen
		/// </summary>
		/// <param name="client"></param>
		/// <param name="connection"></param>
		/// <param name="manual_action"></param>
		/// <param name="direct_ip_connection">Legt im SG3-Protocol Tastaturmodus fest, für Distributionsmodul-Verbindung</param>
		/// <returns></returns>
		bool IdentifyDevice(ISG3GuiClient client, IConnection connection, bool manual_action, bool direct_ip_connection = false);

	}

} // end of namespace
