namespace SmartGraph3.Tests.Engine
{
	using System;
	using System.IO;
	using Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation;
	using Lorlelio.SmartGraph3.BackgroundServices.ProtocolManager.Implementation;
	using Lorlelio.SmartGraph3.BackgroundServices.UserManager.Implementation;
	using Lorlelio.SmartGraph3.BackgroundServices.UserSpecificConfigData.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;

	/// <summary>
	/// The engine's data parts on a temporary data folder, created in the order StartServices
	/// creates them (protocol manager, device factory, data store, user manager, config store);
	/// no device manager and no threads.
	/// </summary>
	public class EngineParts : ISG3BackgroundServices, IDisposable
	{
		public readonly string DataDir = Path.Combine(Path.GetTempPath(), "sg3engine_" + Guid.NewGuid().ToString("N"));

		public EngineParts()
		{
			BackgroundSettings = new BackgroundSetgs(new ProgSettings { IniFileName = Path.Combine(DataDir, "SmartGraph3.ini"), AppDataPath = DataDir });
			ProtocolManager = new SG3ProtocolManager(this);
			DeviceFactory = new DeviceFactory(this);
			DataSource = new DataStore(this);
			UserManager = new SG3UserManager(this);
			UserSpecificConfigFileStore = new UserSpecificConfigFileStore(this);
		}

		public IBackgroundSettings BackgroundSettings { get; set; }
		public ISG3ProtocolManager ProtocolManager { get; private set; }
		public IDeviceFactory DeviceFactory { get; private set; }
		public ISG3DataSource DataSource { get; private set; }
		public ISG3UserManager UserManager { get; private set; }
		public IUserSpecificConfigFileStore UserSpecificConfigFileStore { get; private set; }
		public ISG3USBMonitor USBMonitor { get { return null; } }
		public ISG3DeviceManager DeviceManager { get { return null; } }
		public ISG3UDPServer UDPServer { get { return null; } }
		public ISmartGraph3APIServer SmartGraph3API { get { return null; } }
		public bool StartSG3API() { return false; }
		public bool StopSG3API() { return false; }
		public void StartServices(ISG3ServiceBase service_base) { }
		public void StopServices() { }

		public void Dispose()
		{
			try { Directory.Delete(DataDir, true); } catch (Exception) { }
		}
	}
}
