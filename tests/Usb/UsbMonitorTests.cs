namespace SmartGraph3.Tests.Usb
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation;
	using Lorlelio.SmartGraph3.BackgroundServices.DeviceManager.Implementation;
	using Lorlelio.SmartGraph3.BackgroundServices.ProtocolManager.Implementation;
	using Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.USB.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.UserSpecificConfigData.Model;
	using SmartGraph3.Tests.Devices;
	using Xunit;

	/// <summary>
	/// The engine's USB monitor as the service runs it (IPC setting UseService, a service base, so
	/// UsbMonitorNativeWindow) with the data store, device factory, protocol manager and device
	/// manager, in an AppDomain of its own: stopping it the engine's way (AppCntl.ShutDown, then
	/// EndUSBMonitorThread) ends only its thread.
	/// </summary>
	public sealed class UsbMonitorHost : MarshalByRefObject, ISG3BackgroundServices, ISG3ServiceBase, IIPCSettings
	{
		private readonly string m_data_dir = Path.Combine(Path.GetTempPath(), "sg3usb_" + Guid.NewGuid().ToString("N"));
		private UsbMonitorThread m_monitor;
		private int m_firmware_events;

		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>Starts the monitor thread with this as service base, or with none.</summary>
		public void Start(bool with_service_base)
		{
			BackgroundSettings = new BackgroundSetgs(new ProgSettings { IniFileName = Path.Combine(m_data_dir, "SmartGraph3.ini"), AppDataPath = m_data_dir });
			ProtocolManager = new SG3ProtocolManager(this);
			DeviceFactory = new DeviceFactory(this);
			DataSource = new DataStore(this);
			DeviceManager = new SG3DeviceManager(this);
			m_monitor = new UsbMonitorThread(this, this);
			m_monitor.NewDeviceNeedsFirmware += (device, ea) => Interlocked.Increment(ref m_firmware_events);
			m_monitor.StartUSBMonitorThread(with_service_base ? this : null);
		}

		public bool Running
		{
			get { return m_monitor.ThreadStarted; }
		}

		public int FirmwareEvents
		{
			get { return m_firmware_events; }
		}

		public ulong[] DeviceIds()
		{
			return DataSource.GetAllDevices(null).Select(d => d.ConfigData.DeviceSpecificId).ToArray();
		}

		public bool IsConnected(ulong device_specific_id)
		{
			return m_monitor.GetDeviceIsConnected(device_specific_id);
		}

		/// <summary>What the firmware update asks for: the connection of the blank device (id 0).</summary>
		public bool BlankDeviceHandedOut()
		{
			return m_monitor.GetConnectionForDevice(0) != null;
		}

		public bool Stop()
		{
			AppCntl.Instance.ShutDown();
			m_monitor.EndUSBMonitorThread();
			bool stopped = UsbMonitorTests.WaitFor(() => !m_monitor.ThreadStarted);
			try { Directory.Delete(m_data_dir, true); } catch (Exception) { }
			return stopped;
		}

		public IBackgroundSettings BackgroundSettings { get; set; }
		public ISG3ProtocolManager ProtocolManager { get; private set; }
		public IDeviceFactory DeviceFactory { get; private set; }
		public ISG3DataSource DataSource { get; private set; }
		public ISG3DeviceManager DeviceManager { get; private set; }
		public ISG3USBMonitor USBMonitor { get { return m_monitor; } }
		public ISG3UDPServer UDPServer { get { return null; } }
		public ISmartGraph3APIServer SmartGraph3API { get { return null; } }
		public ISG3UserManager UserManager { get { return null; } }
		public IUserSpecificConfigFileStore UserSpecificConfigFileStore { get { return null; } }
		public bool StartSG3API() { return false; }
		public bool StopSG3API() { return false; }
		public void StartServices(ISG3ServiceBase service_base) { }
		public void StopServices() { }

		// the service base (a Windows service status handle) and the IPC settings of the service
		public IntPtr SG3ServiceHandle { get { return new IntPtr(0x5347); } }
		void ISG3ServiceBase.Stop() { }
		public string ServiceHost { get { return "127.0.0.1"; } }
		public ushort ServicePort { get { return 0; } }
		public bool UseService { get { return true; } }
		public bool ReadSettings() { return true; }
	}

	/// <summary>
	/// The monitor host in its AppDomain, and the device list of the stand-in HID library
	/// (stubs/hidstandin, named to it by SG3_HID_STANDIN): a line plugs a stand-in device in.
	/// </summary>
	public sealed class UsbRig : IDisposable
	{
		private static readonly string s_list_file = Path.Combine(Path.GetTempPath(), "sg3hid_" + Guid.NewGuid().ToString("N") + ".list");
		private readonly AppDomain m_domain;
		public readonly UsbMonitorHost Host;

		public UsbRig()
		{
			// the library is built next to the test assemblies when the build did not bring it
			string lib = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libsg3hid.so");
			if (!File.Exists(lib))
			{
				string source = Path.Combine(StandInDevice.RepoDir, "stubs", "hidstandin", "sg3hid.c");
				using (Process gcc = Process.Start(new ProcessStartInfo("gcc", string.Format("-shared -fPIC -O2 -o \"{0}\" \"{1}\" -lpthread", lib, source)) { UseShellExecute = false }))
					gcc.WaitForExit();
			}
			Environment.SetEnvironmentVariable("SG3_HID_STANDIN", s_list_file);
			Plug();
			m_domain = AppDomain.CreateDomain("UsbMonitor", null, new AppDomainSetup
			{
				ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
				ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
			});
			Host = (UsbMonitorHost)m_domain.CreateInstanceAndUnwrap(typeof(UsbMonitorHost).Assembly.FullName, typeof(UsbMonitorHost).FullName);
		}

		/// <summary>Plugs in the given stand-in devices (VID 9169 and the PID of the device class), unplugs all others.</summary>
		public void Plug(params Tuple<StandInDevice, int>[] devices)
		{
			File.WriteAllLines(s_list_file, devices.Select(d => string.Format(@"\\?\hid#vid_23d1&pid_{0:x4}#standin{1} 9169 {0} {1}", d.Item2, d.Item1.TcpPort)).ToArray());
		}

		public void Dispose()
		{
			Plug();
			bool stopped = Host.Stop();
			AppDomain.Unload(m_domain);
			File.Delete(s_list_file);
			if (!stopped)
				throw new InvalidOperationException("the USB monitor thread did not end when stopped as the engine stops it");
		}
	}

	public class UsbMonitorTests
	{
		private const int PidLoggerNG = 2050;

		internal static bool WaitFor(Func<bool> condition, int timeout_ms = 20000)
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

		/// <summary>The threads of this process whose (15-character) name starts with name_start.</summary>
		private static string[] Threads(string name_start)
		{
			return Directory.GetDirectories("/proc/self/task").Where(t =>
			{
				try { return File.ReadAllText(Path.Combine(t, "comm")).StartsWith(name_start); } catch (IOException) { return false; }
			}).ToArray();
		}

		/// <summary>User and system CPU time (clock ticks) of the named threads.</summary>
		private static long CpuTicks(string name_start)
		{
			long ticks = 0;
			foreach (string task in Threads(name_start))
			{
				string stat = File.ReadAllText(Path.Combine(task, "stat"));
				string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
				ticks += long.Parse(fields[11]) + long.Parse(fields[12]);
			}
			return ticks;
		}

		[Fact]
		public void UsbDeviceIsIdentifiedAddedAndConnectedUntilUnplugged()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng"))
			using (UsbRig rig = new UsbRig())
			{
				rig.Plug(Tuple.Create(stand_in, PidLoggerNG));
				rig.Host.Start(true);
				Assert.True(WaitFor(() => rig.Host.IsConnected(stand_in.DeviceId)), "the stand-in USB device is not connected");
				Assert.Equal(new[] { stand_in.DeviceId }, rig.Host.DeviceIds());

				// scanned every second, the device keeps the one connection it was listed with
				Thread.Sleep(3500);
				Assert.InRange(Threads("USBConnection r").Length, 1, 2);

				rig.Plug();
				Assert.True(WaitFor(() => !rig.Host.IsConnected(stand_in.DeviceId)), "the unplugged device is still connected");
			}
		}

		[Fact]
		public void BlankDeviceRaisesNewDeviceNeedsFirmware()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng --blank"))
			using (UsbRig rig = new UsbRig())
			{
				rig.Plug(Tuple.Create(stand_in, PidLoggerNG));
				rig.Host.Start(true);
				Assert.True(WaitFor(() => rig.Host.FirmwareEvents > 0), "no NewDeviceNeedsFirmware");
				Assert.True(rig.Host.BlankDeviceHandedOut());
				Assert.Empty(rig.Host.DeviceIds());
			}
		}

		[Fact]
		public void MonitorStartedWithoutServiceHandleIdlesWhenNoDeviceIsPresent()
		{
			using (UsbRig rig = new UsbRig())
			{
				rig.Host.Start(false);
				Thread.Sleep(1500);
				long before = CpuTicks("USBMonitorThrea");
				Thread.Sleep(3000);
				long used = CpuTicks("USBMonitorThrea") - before;
				Assert.True(rig.Host.Running);
				// 3 s are 300 ticks: a spinning loop uses nearly all of them
				Assert.InRange(used, 0, 15);
			}
		}
	}
}
