using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model
{
	/// <summary>
	/// The background services as the GUI sees them: in-process (DirectBackgroundServices) or
	/// through the remoting client (RemotingBackgroundServicesClient).
	/// </summary>
	public interface IBackgroundServices
	{
		IDataSource DataSource { get; }
		IUSBMonitor USBMonitor { get; }
		IDeviceManager DeviceManager { get; }
		IProtocolManager ProtocolManager { get; }
		IUDPServer UDPServer { get; }
		ISmartGraph3APIServer SmartGraph3API { get; }
		ISmartGraphUserManager UserManager { get; }
		IUserSpecificConfigFileStore UserSpecificConfigFileStore { get; }

		IBackgroundSettings GetBackgroundSettings();
		/// <summary>
		/// Spelled as every implementer and caller spells it.
		/// </summary>
		void SetBackroundSettings(IBackgroundSettings settings);
		void Disconnect();
	}
}
