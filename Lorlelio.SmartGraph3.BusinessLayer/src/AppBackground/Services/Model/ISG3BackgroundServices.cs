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
	/// The engine inside the process that runs it (SG3BackgroundServices.Instance): its
	/// sub-services with their server-side interfaces.
	/// </summary>
	public interface ISG3BackgroundServices
	{
		IBackgroundSettings BackgroundSettings { get; set; }

		ISG3DataSource DataSource { get; }
		ISG3USBMonitor USBMonitor { get; }
		ISG3DeviceManager DeviceManager { get; }
		ISG3ProtocolManager ProtocolManager { get; }
		ISG3UDPServer UDPServer { get; }
		ISmartGraph3APIServer SmartGraph3API { get; }
		ISG3UserManager UserManager { get; }
		IUserSpecificConfigFileStore UserSpecificConfigFileStore { get; }

		bool StartSG3API();
		bool StopSG3API();
		/// <summary>
		/// service_base is null when the engine runs in the GUI's process.
		/// </summary>
		void StartServices(ISG3ServiceBase service_base);
		void StopServices();
		/// <summary>
		/// Builds the devices: the data store reads its device folders through it.
		/// </summary>
		IDeviceFactory DeviceFactory { get; }
	}
}
