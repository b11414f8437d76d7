namespace SmartGraph3.Tests.Api
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.ServiceModel;
	using Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation;
	using Lorlelio.SmartGraph3.BackgroundServices.ProtocolManager.Implementation;
	using Lorlelio.SmartGraph3.BackgroundServices.SmartGraph3API.Implementation;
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
	using Xunit;

	/// <summary>
	/// The SOAP API over a data store holding the demo data, queried by a client built from the
	/// same contract.
	/// </summary>
	public class ApiTests : IDisposable
	{
		private const string DemoDeviceId = "e95e9d53-9424-422e-8f4f-f3d747fe1678";
		private const string DemoTemperatureId = "600590e2-3580-418e-a705-e18d95b03cde";

		private readonly string m_temp_dir = Path.Combine(Path.GetTempPath(), "sg3api_" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			try { Directory.Delete(m_temp_dir, true); } catch (Exception) { }
		}

		/// <summary>
		/// What DataStore takes from the engine: settings on a temporary data folder, the protocol
		/// manager and the device factory.
		/// </summary>
		private class EngineParts : ISG3BackgroundServices
		{
			public EngineParts(string data_dir)
			{
				BackgroundSettings = new BackgroundSetgs(new ProgSettings { IniFileName = Path.Combine(data_dir, "SmartGraph3.ini"), AppDataPath = data_dir });
				ProtocolManager = new SG3ProtocolManager(this);
				DeviceFactory = new DeviceFactory(this);
			}

			public IBackgroundSettings BackgroundSettings { get; set; }
			public ISG3ProtocolManager ProtocolManager { get; private set; }
			public ISG3DataSource DataSource { get; set; }
			public IDeviceFactory DeviceFactory { get; private set; }
			public ISG3USBMonitor USBMonitor { get { return null; } }
			public ISG3DeviceManager DeviceManager { get { return null; } }
			public ISG3UDPServer UDPServer { get { return null; } }
			public ISmartGraph3APIServer SmartGraph3API { get { return null; } }
			public ISG3UserManager UserManager { get { return null; } }
			public IUserSpecificConfigFileStore UserSpecificConfigFileStore { get { return null; } }
			public bool StartSG3API() { return false; }
			public bool StopSG3API() { return false; }
			public void StartServices(ISG3ServiceBase service_base) { }
			public void StopServices() { }
		}

		private static ushort FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void ApiAnswersFromTheDataStoreUntilStopped()
		{
			EngineParts engine = new EngineParts(m_temp_dir);
			DataStore store = new DataStore(engine);
			engine.DataSource = store;
			store.InstallDemoData(null);
			ushort port = FreePort();
			engine.BackgroundSettings.ProgramSettings.SG3APIPort = port;
			SmartGraph3APIServer server = new SmartGraph3APIServer(engine);
			server.StartAPI();
			try
			{
				Assert.True(server.IsStarted);
				ChannelFactory<ISmartGraph3API> factory = new ChannelFactory<ISmartGraph3API>(new BasicHttpBinding(),
					new EndpointAddress(String.Format("http://127.0.0.1:{0}/SmartGraph3API/", port)));
				ISmartGraph3API client = factory.CreateChannel();

				SG3APIDeviceIdentification demo = Assert.Single(client.GetDeviceList(new GetDeviceListRequest()).DeviceIdentification);
				Assert.Equal(DemoDeviceId, demo.DeviceId);
				Assert.Equal("DemoLogger", demo.DeviceName);
				Assert.Equal(SG3APIDeviceTypeEnum.NetworkLogger, demo.DeviceType);

				SG3APIDeviceInformation info = client.GetDeviceInformation(new GetDeviceInformationRequest(demo.DeviceId)).DeviceInformation;
				Assert.Equal(ulong.MaxValue, info.SerialNumber);
				SG3APIChannelInformation temperature = info.Channels.Single(c => c.ChannelId == DemoTemperatureId);
				Assert.Equal("°C", temperature.Unit);
				Assert.Equal(SG3APIValueTypeEnum.Act, temperature.ValueType);

				// the demo readings come every 10 minutes from 11:00 to 17:00 today (this machine runs on UTC)
				DateTime today = DateTime.Today;
				SG3APISensorValue[] values = client.GetMeasureValues(new GetMeasureValuesRequest(demo.DeviceId, DemoTemperatureId,
					today.AddHours(12), today.AddHours(13))).SensorValues;
				Assert.Equal(today.AddHours(12), values.First().MeasureTime);
				Assert.Equal(21.1, values.First().Value);
				Assert.Equal(today.AddHours(13), values.Last().MeasureTime);
				Assert.Equal(7, values.Length);

				// no varying limits stored: the group's fixed limit applies from the start of the range
				GetAlarmSettingsHistoryResponse alarms = client.GetAlarmSettingsHistory(new GetAlarmSettingsHistoryRequest(demo.DeviceId,
					DemoTemperatureId, today, today.AddDays(1)));
				Assert.Equal(today, Assert.Single(alarms.AlarmMaxValue).ValidFrom);

				Assert.Equal(today.AddHours(17), client.GetLastValueTimeForDevice(new GetLastValueTimeForDeviceRequest(demo.DeviceId)).DeviceLastValueTime);

				FaultException fault = Assert.ThrowsAny<FaultException>(() =>
					client.GetLastValueTimeForDevice(new GetLastValueTimeForDeviceRequest(Guid.NewGuid().ToString())));
				Assert.Contains("unknown device id", fault.Message);
				factory.Abort();
			}
			finally
			{
				server.StopAPI();
			}
			Assert.False(server.IsStarted);
			Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port).Close());
		}
	}
}
