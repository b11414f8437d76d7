namespace SmartGraph3.Tests.Engine
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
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
	/// creates them (protocol manager, device factory, data store, user manager, config store).
	/// A test that needs the device manager or the USB monitor sets it; no threads are started here.
	/// </summary>
	public class EngineParts : ISG3BackgroundServices, IDisposable
	{
		private readonly TempDir m_temp = new TempDir();

		public EngineParts()
		{
			BackgroundSettings = new BackgroundSetgs(new ProgSettings { IniFileName = Path.Combine(DataDir, "SmartGraph3.ini"), AppDataPath = DataDir });
			ProtocolManager = new SG3ProtocolManager(this);
			DeviceFactory = new DeviceFactory(this);
			DataSource = new DataStore(this);
			UserManager = new SG3UserManager(this);
			UserSpecificConfigFileStore = new UserSpecificConfigFileStore(this);
		}

		public string DataDir
		{
			get { return m_temp.Path; }
		}

		public IBackgroundSettings BackgroundSettings { get; set; }
		public ISG3ProtocolManager ProtocolManager { get; private set; }
		public IDeviceFactory DeviceFactory { get; private set; }
		public ISG3DataSource DataSource { get; private set; }
		public ISG3UserManager UserManager { get; private set; }
		public IUserSpecificConfigFileStore UserSpecificConfigFileStore { get; private set; }
		public ISG3DeviceManager DeviceManager { get; set; }
		public ISG3USBMonitor USBMonitor { get; set; }
		public ISG3UDPServer UDPServer { get { return null; } }
		public ISmartGraph3APIServer SmartGraph3API { get { return null; } }
		public bool StartSG3API() { return false; }
		public bool StopSG3API() { return false; }
		public void StartServices(ISG3ServiceBase service_base) { }
		public void StopServices() { }

		public void Dispose()
		{
			m_temp.Dispose();
		}
	}

	/// <summary>A folder of its own under the temp path, removed with its content on Dispose.</summary>
	public sealed class TempDir : IDisposable
	{
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sg3test_" + Guid.NewGuid().ToString("N"));

		public TempDir()
		{
			Directory.CreateDirectory(Path);
		}

		public void Dispose()
		{
			try { Directory.Delete(Path, true); } catch (Exception) { }
		}
	}

	/// <summary>What several test classes share: waiting, loopback ports, AppDomains.</summary>
	public static class TestEnv
	{
		/// <summary>Polls condition every 100 ms until it holds or timeout_ms has passed.</summary>
		public static bool WaitFor(Func<bool> condition, int timeout_ms = 30000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > timeout_ms)
					return false;
				Thread.Sleep(100);
			}
			return true;
		}

		public static ushort FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static bool Listens(ushort port)
		{
			try { new TcpClient("127.0.0.1", port).Close(); return true; }
			catch (SocketException) { return false; }
		}

		/// <summary>
		/// A T in an AppDomain of its own, for what ends process-wide state (AppCntl.ShutDown) when
		/// stopped the engine's way. No shadow copy: the engine finds the stand-in HID library beside
		/// its assembly.
		/// </summary>
		public static T CreateInDomain<T>(string name, out AppDomain domain)
		{
			domain = AppDomain.CreateDomain(name, null, new AppDomainSetup
			{
				ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
				ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
			});
			return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
		}
	}
}
