namespace SmartGraph3.Tests.Service
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.ServiceModel;
	using System.Threading;
	using System.Xml.Linq;
	using Lorlelio.SmartGraph3.BackgroundServices.SmartGraph3API.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
	using Lorlelio.SmartGraph3.EmbeddedServices.Implementation;
	using Lorlelio.SmartGraph3.IPCLayer.Implementation;
	using SmartGraph3.Tests.Devices;
	using Xunit;

	/// <summary>
	/// The service program (010) under mono-service, reached by the GUI's remoting client (005);
	/// and the same engine in-process (004). Each client runs in an AppDomain of its own: its
	/// Disconnect clears the keep-running flag of the domain for good.
	/// </summary>
	public class ServiceTests : IDisposable
	{
		private readonly string m_temp_dir = Path.Combine(Path.GetTempPath(), "sg3service_" + Guid.NewGuid().ToString("N"));

		public ServiceTests()
		{
			Directory.CreateDirectory(m_temp_dir);
		}

		public void Dispose()
		{
			try { Directory.Delete(m_temp_dir, true); } catch (Exception) { }
		}

		private static T CreateInDomain<T>(AppDomain domain)
		{
			return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
		}

		private static AppDomain NewDomain(string name)
		{
			// no shadow copy: the engine finds the stand-in HID library beside its assembly
			return AppDomain.CreateDomain(name, null, new AppDomainSetup
			{
				ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
				ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
			});
		}

		private static int RunScript(params string[] args)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "010_SmartGraph3Service", "sg3service.sh")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			ProcessStartInfo psi = new ProcessStartInfo("bash",
				"\"" + Path.Combine(dir, "010_SmartGraph3Service", "sg3service.sh") + "\" " + String.Join(" ", args.Select(a => "\"" + a + "\"")));
			psi.UseShellExecute = false;
			psi.EnvironmentVariables["SG3_SERVICE_EXE"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartGraph3Service.exe");
			using (Process process = Process.Start(psi))
			{
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		internal static ushort FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private static List<EventTypeEnum> ProtocolFileEvents(string data_dir)
		{
			return Directory.GetFiles(Path.Combine(data_dir, "Protocol"), "Protocol_*.xml")
				.SelectMany(f => XDocument.Load(f).Descendants("EventType"))
				.Select(e => (EventTypeEnum)Int32.Parse(e.Value)).ToList();
		}

		[Fact]
		public void ServiceServesRemoteClientFromStartToStop()
		{
			ushort port = FreePort();
			Assert.Equal(0, RunScript("start", m_temp_dir, port.ToString()));
			bool stopped = false;
			try
			{
				Stopwatch watch = Stopwatch.StartNew();
				while (true)
				{
					try { new TcpClient("127.0.0.1", port).Close(); break; }
					catch (SocketException) { Assert.True(watch.Elapsed.TotalSeconds < 60, "service does not listen"); Thread.Sleep(250); }
				}

				AppDomain domain = NewDomain("RemoteClient");
				using (StandInDevice stand_in = new StandInDevice("--kind loggerng --sample 1 --store 1 --history 12"))
				{
					try
					{
						CreateInDomain<ClientJobs>(domain).RunRemote(Path.Combine(m_temp_dir, "SmartGraph3.ini"), stand_in.TcpPort);
					}
					finally
					{
						AppDomain.Unload(domain);
					}
				}

				Assert.Equal(0, RunScript("stop", m_temp_dir));
				stopped = true;
			}
			finally
			{
				if (!stopped)
					RunScript("stop", m_temp_dir);
			}

			Assert.Contains("starting background processing", File.ReadAllText(Path.Combine(m_temp_dir, "Log", "SmartGraph3.txt")));
			List<EventTypeEnum> events = ProtocolFileEvents(m_temp_dir);
			Assert.Equal(EventTypeEnum.ProgramStarted, events.First());
			Assert.Equal(EventTypeEnum.ProgramStopped, events.Last());
		}

		[Fact]
		public void EmbeddedEngineServesTheSameCalls()
		{
			string ini_file = Path.Combine(m_temp_dir, "SmartGraph3.ini");
			ushort api_port = FreePort();
			File.WriteAllText(ini_file, "[SmartGraph3]\nAppDataPath=" + m_temp_dir + "\nSG3APIActive=true\nSG3APIPort=" + api_port
				+ "\n[DeviceSettings]\nUDPBroadcastAddress=127.0.0.1\n");
			AppDomain domain = NewDomain("EmbeddedEngine");
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng --sample 1 --store 1 --history 12"))
			{
				try
				{
					CreateInDomain<ClientJobs>(domain).RunEmbedded(ini_file, stand_in.TcpPort, api_port);
				}
				finally
				{
					AppDomain.Unload(domain);
				}
			}
			Assert.Equal(EventTypeEnum.ProgramStopped, ProtocolFileEvents(m_temp_dir).Last());
		}
	}

	/// <summary>
	/// The GUI's calls through IBackgroundServices, run in the AppDomain it is created in.
	/// </summary>
	public class ClientJobs : MarshalByRefObject
	{
		private const string DemoDeviceId = "e95e9d53-9424-422e-8f4f-f3d747fe1678";
		private static readonly Guid DemoTemperatureId = new Guid("600590e2-3580-418e-a705-e18d95b03cde");

		public void RunRemote(string ini_file, int device_port)
		{
			ProgSettings program_settings = new ProgSettings { IniFileName = ini_file };
			IPCSettings ipc_settings = new IPCSettings(program_settings);
			Assert.True(ipc_settings.ReadSettings());
			ISG3GuiClient client = new SG3GuiClient(true);
			RemotingBackgroundServicesClient services = new RemotingBackgroundServicesClient(ipc_settings, client);
			RunJobs(services, client, 2000, device_port, 0);
			services.Disconnect();

			// the service wrote the settings to its INI file
			program_settings.ReadProgramSettings();
			Assert.Equal(4321UL * 1024, program_settings.MaxLogSize);
		}

		public void RunEmbedded(string ini_file, int device_port, ushort ini_api_port)
		{
			ISG3GuiClient client = new SG3GuiClient(true);
			DirectBackgroundServices services = new DirectBackgroundServices(new ProgSettings { IniFileName = ini_file });
			RunJobs(services, client, 0, device_port, ini_api_port);
			services.Disconnect();
		}

		private static string[] ApiDeviceIds(ushort port)
		{
			ChannelFactory<ISmartGraph3API> factory = new ChannelFactory<ISmartGraph3API>(new BasicHttpBinding(),
				new EndpointAddress(String.Format("http://127.0.0.1:{0}/SmartGraph3API/", port)));
			try { return factory.CreateChannel().GetDeviceList(new GetDeviceListRequest()).DeviceIdentification.Select(d => d.DeviceId).ToArray(); }
			finally { factory.Abort(); }
		}

		/// <summary>ini_api_port: the API port of an INI that has the API active, else 0.</summary>
		private static void RunJobs(IBackgroundServices services, ISG3GuiClient client, int first_poll_wait_ms, int device_port, ushort ini_api_port)
		{
			ManualResetEvent data_changed = new ManualResetEvent(false);
			ManualResetEvent protocol_added = new ManualResetEvent(false);
			List<DeviceStatusEnum> statuses = new List<DeviceStatusEnum>();
			services.DataSource.DataChangeEvent += (sender, ea) => data_changed.Set();
			services.DeviceManager.DeviceStatusChangedEvent += (sender, ea) => { lock (statuses) statuses.Add(ea.Status.StatusEnum); };
			services.ProtocolManager.ProtocolEventAdded += (sender, evt) =>
			{
				if (evt.AdditionalObjectInfo == "client test")
					protocol_added.Set();
			};

			Assert.Empty(services.DataSource.GetAllDevices(client));
			// the remote client's event thread registers on the server with its first poll
			Thread.Sleep(first_poll_wait_ms);

			services.DataSource.InstallDemoData(client);
			Assert.NotEmpty(services.DataSource.GetAllDevices(client));
			if (ini_api_port != 0)
				Assert.Contains(DemoDeviceId, ApiDeviceIds(ini_api_port));
			ISensorValueList values;
			DateTime today = DateTime.Today;
			Assert.True(services.DataSource.ReadSensorValues(client, DemoTemperatureId, out values, today.AddHours(12), today.AddHours(13)));
			Assert.Equal(7, values.Count);
			Assert.True(data_changed.WaitOne(10000), "no data change event");

			DateTime start = DateTime.Now.AddMinutes(-10);
			services.ProtocolManager.AddEvent(client, false, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.ProgramOptionChanged,
				SG3ErrorCodeEnum.NoError, "client test", "", false);
			Assert.True(protocol_added.WaitOne(10000), "no protocol event");
			List<IProtocolEvent> entries = new List<IProtocolEvent>();
			Assert.True(services.ProtocolManager.GetProtocolEntries(start, DateTime.Now.AddMinutes(10), ref entries));
			Assert.Contains(entries, e => e.EventType.EventType == EventTypeEnum.ProgramStarted);
			Assert.Contains(entries, e => e.AdditionalObjectInfo == "client test");

			// the stand-in device at its TCP address, identified and polled
			Assert.True(services.DeviceManager.IdentifyDevice(client, "127.0.0.1", (ushort)device_port, true));
			IDevice device = services.DataSource.GetAllDevices(client).Single(d => !d.SG3DeviceId.Equals(new Guid(DemoDeviceId)));
			Assert.True(services.DeviceManager.GetData(client, device, true));
			Stopwatch watch = Stopwatch.StartNew();
			while (services.DeviceManager.GetDeviceIsBusy(client, device))
			{
				Assert.True(watch.Elapsed.TotalSeconds < 30, "poll does not end");
				Thread.Sleep(100);
			}
			ISensorChannel channel = services.DataSource.GetDeviceBySG3Id(client, device.SG3DeviceId).SensorList.First();
			Assert.True(services.DataSource.ReadSensorValues(client, channel.SG3SensorId, out values, today.AddDays(-1), DateTime.Now.AddDays(1)));
			Assert.True(values.Count >= 12);
			// status events come on the event thread
			while (true)
			{
				lock (statuses)
					if (statuses.Contains(DeviceStatusEnum.StatusReadingData))
						break;
				Assert.True(watch.Elapsed.TotalSeconds < 40, "no device status event");
				Thread.Sleep(100);
			}

			IBackgroundSettings settings = services.GetBackgroundSettings();
			settings.ProgramSettings.MaxLogSize = 4321UL * 1024;
			// the GUI's program settings switch the API on a new port
			ushort api_port = ServiceTests.FreePort();
			settings.ProgramSettings.SG3APIActive = true;
			settings.ProgramSettings.SG3APIPort = api_port;
			services.SetBackroundSettings(settings);
			Assert.Equal(4321UL * 1024, services.GetBackgroundSettings().ProgramSettings.MaxLogSize);
			services.SmartGraph3API.StartAPI();
			Assert.Contains(DemoDeviceId, ApiDeviceIds(api_port));
		}
	}
}
