/*
 * Runs the GUI's background-service calls against the engine in two ways. In the first, a service
 * process is started and stopped by a shell script and reached over remoting. In the second, the
 * engine is embedded in the test process. Either way, InDomain creates ClientJobs in a new
 * AppDomain beside a StandInDevice that listens on TCP. RunJobs then drives protocol events, demo
 * data, device identification and polling, device and serial port settings, and the web API, and
 * the domain is unloaded afterwards. Each test then inspects the data folder: the log text and the
 * protocol day files, whose last event must be ProgramStopped.
 */
namespace SmartGraph3.Tests.Service
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.ServiceModel;
	using System.Threading;
	using System.Xml.Linq;
	using Lorlelio.SmartGraph3.BackgroundServices.SmartGraph3API.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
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
	using SmartGraph3.Tests.Engine;
	using Xunit;

	/// <summary>
	/// The service program (010) under mono-service, reached by the GUI's remoting client (005);
	/// and the same engine in-process (004). Each client runs in an AppDomain of its own: its
	/// Disconnect clears the keep-running flag of the domain for good. In the USB tests' collection:
	/// these engines start USB monitors on the stand-in HID list that those tests plug devices into.
	/// </summary>
	[Collection("UsbStandIn")]
	public class ServiceTests : IDisposable
	{
		private readonly TempDir m_temp = new TempDir();

		public void Dispose()
		{
			m_temp.Dispose();
		}

		private static int RunScript(params string[] args)
		{
			// The script path and every argument are quoted, so folders with spaces pass as one
			// argument each. The script finds the service executable through SG3_SERVICE_EXE, set
			// to the copy in the test's base folder.
			ProcessStartInfo psi = new ProcessStartInfo("bash", "\"" + Path.Combine(StandInDevice.RepoDir, "SmartGraph3Service", "sg3service.sh") + "\" "
				+ String.Join(" ", args.Select(a => "\"" + a + "\"")));
			psi.UseShellExecute = false;
			psi.EnvironmentVariables["SG3_SERVICE_EXE"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartGraph3Service.exe");
			using (Process process = Process.Start(psi))
			{
				process.WaitForExit();
				// The script's exit code. Callers expect 0 for both start and stop.
				return process.ExitCode;
			}
		}

		private static List<EventTypeEnum> ProtocolFileEvents(string data_dir)
		{
			// Parses the text of every EventType element as an integer enum value, across all
			// protocol day files, in file order and then document order.
			return Directory.GetFiles(Path.Combine(data_dir, "Protocol"), "Protocol_*.xml")
				.SelectMany(f => XDocument.Load(f).Descendants("EventType"))
				.Select(e => (EventTypeEnum)Int32.Parse(e.Value)).ToList();
		}

		/// <summary>Runs job in a ClientJobs of a new AppDomain, beside a stand-in device.</summary>
		private static void InDomain(string name, Action<ClientJobs, int> job)
		{
			AppDomain domain;
			// The domain comes back through the out parameter, so the finally can unload it even
			// when the job throws.
			ClientJobs jobs = TestEnv.CreateInDomain<ClientJobs>(name, out domain);
			try
			{
				// The device process lives only for the job, and its TCP port is handed to the
				// job.
				using (StandInDevice stand_in = new StandInDevice("--kind loggerng --sample 1 --store 1 --history 12"))
					job(jobs, stand_in.TcpPort);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void ServiceServesRemoteClientFromStartToStop()
		{
			string dir = m_temp.Path;
			ushort port = TestEnv.FreePort();
			Assert.Equal(0, RunScript("start", dir, port.ToString()));
			// Set only after the asserted stop has run, so the finally stops the service a second
			// time only after a failure.
			bool stopped = false;
			try
			{
				// The service may not listen yet when the start script returns, so its port is
				// polled for up to a minute.
				Assert.True(TestEnv.WaitFor(() => TestEnv.Listens(port), 60000), "service does not listen");
				InDomain("RemoteClient", (jobs, device_port) => jobs.RunRemote(Path.Combine(dir, "SmartGraph3.ini"), device_port));
				Assert.Equal(0, RunScript("stop", dir));
				stopped = true;
			}
			finally
			{
				if (!stopped)
					RunScript("stop", dir);
			}

			// Both checks read files that the service wrote into the data folder given to the
			// start script.
			Assert.Contains("starting background processing", File.ReadAllText(Path.Combine(dir, "Log", "SmartGraph3.txt")));
			List<EventTypeEnum> events = ProtocolFileEvents(dir);
			Assert.Equal(EventTypeEnum.ProgramStarted, events.First());
			Assert.Equal(EventTypeEnum.ProgramStopped, events.Last());
		}

		[Fact]
		public void EmbeddedEngineServesTheSameCalls()
		{
			string ini_file = Path.Combine(m_temp.Path, "SmartGraph3.ini");
			ushort api_port = TestEnv.FreePort();
			// A minimal INI: data in the temp folder, the API active on a free port, and UDP
			// broadcasts sent to 127.0.0.1.
			File.WriteAllText(ini_file, "[SmartGraph3]\nAppDataPath=" + m_temp.Path + "\nSG3APIActive=true\nSG3APIPort=" + api_port
				+ "\n[DeviceSettings]\nUDPBroadcastAddress=127.0.0.1\n");
			InDomain("EmbeddedEngine", (jobs, device_port) => jobs.RunEmbedded(ini_file, device_port, api_port));
			// After the job's Disconnect, the last event in the protocol files is ProgramStopped.
			Assert.Equal(EventTypeEnum.ProgramStopped, ProtocolFileEvents(m_temp.Path).Last());
		}
	}

	/// <summary>
	/// The GUI's calls through IBackgroundServices, run in the AppDomain it is created in.
	/// </summary>
	public class ClientJobs : MarshalByRefObject
	{
		/// <summary>
		/// The id of the device that InstallDemoData adds, as text, to compare with the API's
		/// device ids.
		/// </summary>
		private static readonly string DemoDeviceId = DataStoreTests.DemoDeviceId.ToString();

		public void RunRemote(string ini_file, int device_port)
		{
			Plain(() =>
			{
				// The INI in the service's data folder supplies the IPC settings for connecting.
				ProgSettings program_settings = new ProgSettings { IniFileName = ini_file };
				IPCSettings ipc_settings = new IPCSettings(program_settings);
				Assert.True(ipc_settings.ReadSettings());
				ISG3GuiClient client = new SG3GuiClient(true);
				RemotingBackgroundServicesClient services = new RemotingBackgroundServicesClient(ipc_settings, client);
				// 0: this INI has no active API at start, so the API check after the demo data is
				// skipped here.
				RunJobs(services, client, device_port, 0);
				services.Disconnect();

				// the service wrote the settings to its INI file
				BackgroundSetgs background_settings = new BackgroundSetgs(program_settings);
				// A fresh settings object, read straight from the INI, must show what RunJobs set
				// through the service: the log size and port COM7.
				background_settings.ReadBackgroundSettings();
				Assert.Equal(4321UL * 1024, program_settings.MaxLogSize);
				Assert.NotNull(background_settings.SerialPortConfig.ConfiguredSerialPorts.GetPortByName("COM7"));
			});
		}

		public void RunEmbedded(string ini_file, int device_port, ushort ini_api_port)
		{
			Plain(() =>
			{
				ISG3GuiClient client = new SG3GuiClient(true);
				DirectBackgroundServices services = new DirectBackgroundServices(new ProgSettings { IniFileName = ini_file });
				RunJobs(services, client, device_port, ini_api_port);
				services.Disconnect();
			});
		}

		/// <summary>xunit's assertion exceptions cannot leave the AppDomain: their text can.</summary>
		private static void Plain(Action action)
		{
			try { action(); }
			catch (Exception e) { throw new Exception(e.ToString()); }
		}

		private static string[] ApiDeviceIds(ushort port)
		{
			// A client on the basic HTTP binding to the API at the local address. The factory is
			// aborted in finally whether or not the call succeeds.
			ChannelFactory<ISmartGraph3API> factory = new ChannelFactory<ISmartGraph3API>(new BasicHttpBinding(),
				new EndpointAddress(String.Format("http://127.0.0.1:{0}/SmartGraph3API/", port)));
			// The DeviceId of each device the API lists.
			try { return factory.CreateChannel().GetDeviceList(new GetDeviceListRequest()).DeviceIdentification.Select(d => d.DeviceId).ToArray(); }
			finally { factory.Abort(); }
		}

		/// <summary>ini_api_port: the API port of an INI that has the API active, else 0.</summary>
		private static void RunJobs(IBackgroundServices services, ISG3GuiClient client, int device_port, ushort ini_api_port)
		{
			// Signals set from engine event handlers, which may run on another thread. For the
			// same reason, statuses is locked both where it is filled and where it is read.
			ManualResetEvent data_changed = new ManualResetEvent(false);
			ManualResetEvent protocol_added = new ManualResetEvent(false);
			List<DeviceStatusEnum> statuses = new List<DeviceStatusEnum>();
			services.DataSource.DataChangeEvent += (sender, ea) => data_changed.Set();
			services.DeviceManager.DeviceStatusChangedEvent += (sender, ea) => { lock (statuses) statuses.Add(ea.Status.StatusEnum); };
			services.ProtocolManager.ProtocolEventAdded += (sender, evt) =>
			{
				// Only the events this test adds set the signal, not the engine's own events.
				if (evt.AdditionalObjectInfo == "client test")
					protocol_added.Set();
			};
			// A fresh data folder has no devices yet.
			Assert.Empty(services.DataSource.GetAllDevices(client));

			// the remote client's event thread registers on the server with its first poll; no event reaches it before
			DateTime start = DateTime.Now.AddMinutes(-10);
			// Each try adds another event, so the protocol may hold several "client test" entries.
			// Contains needs only one.
			Assert.True(TestEnv.WaitFor(() =>
			{
				services.ProtocolManager.AddEvent(client, false, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.ProgramOptionChanged,
					SG3ErrorCodeEnum.NoError, "client test", "", false);
				return protocol_added.WaitOne(1500);
			}), "no protocol event");
			List<IProtocolEvent> entries = new List<IProtocolEvent>();
			Assert.True(services.ProtocolManager.GetProtocolEntries(start, DateTime.Now.AddMinutes(10), ref entries));
			Assert.Contains(entries, e => e.EventType.EventType == EventTypeEnum.ProgramStarted);
			Assert.Contains(entries, e => e.AdditionalObjectInfo == "client test");

			services.DataSource.InstallDemoData(client);
			if (ini_api_port != 0)
				Assert.Contains(DemoDeviceId, ApiDeviceIds(ini_api_port));
			ISensorValueList values;
			DateTime today = DateTime.Today;
			Assert.True(services.DataSource.ReadSensorValues(client, DataStoreTests.DemoTemperatureId, out values, today.AddHours(12), today.AddHours(13)));
			// The demo data holds seven temperature values in this hour of today.
			Assert.Equal(7, values.Count);
			// InstallDemoData raised at least one DataChangeEvent.
			Assert.True(data_changed.WaitOne(10000), "no data change event");

			// the stand-in device at its TCP address, identified and polled
			Assert.True(services.DeviceManager.IdentifyDevice(client, "127.0.0.1", (ushort)device_port, true));
			// After identification the device is in the data source, so exactly one device besides
			// the demo device exists.
			IDevice device = services.DataSource.GetAllDevices(client).Single(d => d.SG3DeviceId != DataStoreTests.DemoDeviceId);
			Assert.True(services.DeviceManager.GetData(client, device, true));
			// GetData starts the poll, and the device stops being busy when the poll ends.
			Assert.True(TestEnv.WaitFor(() => !services.DeviceManager.GetDeviceIsBusy(client, device)), "poll does not end");
			ISensorChannel channel = services.DataSource.GetDeviceBySG3Id(client, device.SG3DeviceId).SensorList.First();
			Assert.True(services.DataSource.ReadSensorValues(client, channel.SG3SensorId, out values, today.AddDays(-1), DateTime.Now.AddDays(1)));
			// The device was started with a history, so at least twelve stored values come back.
			Assert.True(values.Count >= 12);
			// status events come on the event thread
			Assert.True(TestEnv.WaitFor(() => { lock (statuses) return statuses.Contains(DeviceStatusEnum.StatusReadingData); }), "no device status event");

			// the device dialog switches the automatic poll on (DeviceEditViewModel.SaveChanges): stored, read back from disk
			device = services.DataSource.GetDeviceBySG3Id(client, device.SG3DeviceId);
			// The change goes through EditedValues. After SetDevice and UpdateDevicePollParams, a
			// fresh GetAllDevices must show AutoPollActive.
			device.ConfigData.SetEditedValues();
			device.ConfigData.EditedValues.AutoPollActive = true;
			Assert.True(services.DataSource.SetDevice(client, device, true));
			services.DataSource.UpdateDevicePollParams(client, device, true);
			Assert.True(services.DataSource.GetAllDevices(client).Single(d => d.SG3DeviceId == device.SG3DeviceId).ConfigData.AutoPollActive);

			// the serial ports dialog (CommandConfigureSerialPortsOk) writes a port the engine then has
			ISerialPortConfig ports = services.GetBackgroundSettings().SerialPortConfig;
			// COM7 is added to the configuration returned by GetBackgroundSettings and written. A
			// second GetBackgroundSettings must then list it.
			ports.ConfiguredSerialPorts.Add(new SerialPortInfo("COM7") { IsConfigured = true, IsActive = true });
			Assert.True(ports.WriteSerialPortConfig());
			Assert.NotNull(services.GetBackgroundSettings().SerialPortConfig.ConfiguredSerialPorts.GetPortByName("COM7"));

			IBackgroundSettings settings = services.GetBackgroundSettings();
			// 4321 KB as bytes.
			settings.ProgramSettings.MaxLogSize = 4321UL * 1024;
			// the GUI's program settings switch the API on a new port
			ushort api_port = TestEnv.FreePort();
			settings.ProgramSettings.SG3APIActive = true;
			settings.ProgramSettings.SG3APIPort = api_port;
			// Applies the log size and API settings together. The API is then started explicitly
			// and must list the demo device on the new port.
			services.SetBackroundSettings(settings);
			Assert.Equal(4321UL * 1024, services.GetBackgroundSettings().ProgramSettings.MaxLogSize);
			services.SmartGraph3API.StartAPI();
			Assert.Contains(DemoDeviceId, ApiDeviceIds(api_port));
		}
	}
}
