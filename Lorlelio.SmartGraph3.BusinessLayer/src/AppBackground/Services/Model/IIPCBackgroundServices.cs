using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model
{
	/// <summary>
	/// The .NET Remoting contract between the GUI process and the service: every IIPC* call plus
	/// the event poll and the background settings. Whatever crosses it is [Serializable].
	/// </summary>
	public interface IIPCBackgroundServices : IIPCDataSource, IIPCUSBMonitor, IIPCDeviceManager,
		IIPCProtocolManager, IIPCUDPServer, IIPCSmartGraph3API, IIPCSmartGraphUserManager,
		IUserSpecificConfigFileStore
	{
		void Disconnect(ISG3GuiClient client);
		/// <summary>
		/// The events queued for this client since its last call.
		/// </summary>
		IList<ISG3BackgroundEvent> GetEvents(ISG3GuiClient client);
		IBackgroundSettings GetBackgroundSettings();
		void SetBackroundSettings(IBackgroundSettings settings);
	}
}
