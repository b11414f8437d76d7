namespace SmartGraph3.Tests.Usb
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using Lorlelio.SmartGraph3.BackgroundServices.DeviceManager.Implementation;
	using Lorlelio.SmartGraph3.BackgroundServices.USBMonitor.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
	using SmartGraph3.Tests.Devices;
	using SmartGraph3.Tests.Engine;
	using Xunit;

	/// <summary>
	/// The engine's USB monitor as the service runs it (IPC setting UseService, a service base, so
	/// UsbMonitorNativeWindow) with the data store, device factory, protocol manager and device
	/// manager, in an AppDomain of its own: stopping it the engine's way (AppCntl.ShutDown, then
	/// EndUSBMonitorThread) ends only its thread.
	/// </summary>
	public sealed class UsbMonitorHost : MarshalByRefObject, ISG3ServiceBase, IIPCSettings
	{
		private EngineParts m_engine;
		private UsbMonitorThread m_monitor;
		private int m_firmware_events;

		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>Starts the monitor thread with this as service base, or with none.</summary>
		public void Start(bool with_service_base)
		{
			m_engine = new EngineParts();
			m_engine.DeviceManager = new SG3DeviceManager(m_engine);
			m_engine.USBMonitor = m_monitor = new UsbMonitorThread(m_engine, this);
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
			return m_engine.DataSource.GetAllDevices(null).Select(d => d.ConfigData.DeviceSpecificId).ToArray();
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
			bool stopped = TestEnv.WaitFor(() => !m_monitor.ThreadStarted, 20000);
			m_engine.Dispose();
			return stopped;
		}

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
		private const int PidLoggerNG = 2050;
		private readonly string m_list_file = Path.Combine(Path.GetTempPath(), "sg3hid_" + Guid.NewGuid().ToString("N") + ".list");
		private readonly AppDomain m_domain;
		public readonly UsbMonitorHost Host;

		public UsbRig()
		{
			Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libsg3hid.so")), "build stubs/hidstandin/libsg3hid.so first (README)");
			Environment.SetEnvironmentVariable("SG3_HID_STANDIN", m_list_file);
			Plug(null);
			Host = TestEnv.CreateInDomain<UsbMonitorHost>("UsbMonitor", out m_domain);
		}

		/// <summary>Plugs in the stand-in device as a LoggerNG (VID 9169), or unplugs it (null).</summary>
		public void Plug(StandInDevice stand_in)
		{
			File.WriteAllText(m_list_file, stand_in == null ? "" : string.Format(@"\\?\hid#vid_23d1&pid_{0:x4}#standin{1} 9169 {0} {1}", PidLoggerNG, stand_in.TcpPort));
		}

		/// <summary>Stops the monitor with the devices still plugged in, as the service stops.</summary>
		public void Dispose()
		{
			bool stopped = Host.Stop();
			// the plugged-in devices' connections are closed: no reader thread is left waiting
			bool readers_ended = TestEnv.WaitFor(() => UsbMonitorTests.Threads("USBConnection r").Length == 0, 5000);
			Plug(null);
			AppDomain.Unload(m_domain);
			File.Delete(m_list_file);
			Environment.SetEnvironmentVariable("SG3_HID_STANDIN", null);
			if (!stopped)
				throw new InvalidOperationException("the USB monitor thread did not end when stopped as the engine stops it");
			if (!readers_ended)
				throw new InvalidOperationException("a plugged-in USB device's connection stays open after the monitor stopped");
		}
	}

	/// <summary>
	/// One collection with the service tests: the stand-in HID list is named process-wide (and to the
	/// service processes the tests start), so an engine there would find the device plugged in here.
	/// </summary>
	[Collection("UsbStandIn")]
	public class UsbMonitorTests
	{
		/// <summary>The threads of this process whose (15-character) name starts with name_start.</summary>
		internal static string[] Threads(string name_start)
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
				rig.Plug(stand_in);
				rig.Host.Start(true);
				Assert.True(TestEnv.WaitFor(() => rig.Host.IsConnected(stand_in.DeviceId)), "the stand-in USB device is not connected");
				Assert.Equal(new[] { stand_in.DeviceId }, rig.Host.DeviceIds());

				// scanned every second, the device keeps the one connection it was listed with
				Thread.Sleep(3500);
				Assert.InRange(Threads("USBConnection r").Length, 1, 2);

				rig.Plug(null);
				Assert.True(TestEnv.WaitFor(() => !rig.Host.IsConnected(stand_in.DeviceId)), "the unplugged device is still connected");

				// plugged in again, it is connected again (and still plugged in when the rig stops the monitor)
				rig.Plug(stand_in);
				Assert.True(TestEnv.WaitFor(() => rig.Host.IsConnected(stand_in.DeviceId)), "the device plugged in again is not connected");
			}
		}

		[Fact]
		public void BlankDeviceRaisesNewDeviceNeedsFirmware()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng --blank"))
			using (UsbRig rig = new UsbRig())
			{
				rig.Plug(stand_in);
				rig.Host.Start(true);
				Assert.True(TestEnv.WaitFor(() => rig.Host.FirmwareEvents > 0), "no NewDeviceNeedsFirmware");
				Assert.True(rig.Host.BlankDeviceHandedOut());
				// scanned every second, the device stays plugged in: one event for one plugging-in
				Thread.Sleep(3500);
				Assert.Equal(1, rig.Host.FirmwareEvents);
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
