/*
 * Tests SG3DeviceManager on a full engine against devices simulated by StandInDevice, reached over
 * TCP or over a serial pty. Manager actions such as GetData, SyncClock or WriteConfigChanges
 * return once they have started, and the device then stays busy until the work ends. The tests
 * therefore wait with WaitIdle and afterwards inspect the newest protocol event for the device,
 * the status sequence it went through, the data store, and what StandInDevice reports having
 * logged or printed. Status and protocol events arrive on other threads and are collected under
 * locks. Dispose stops the polling thread before it disposes the engine.
 */
namespace SmartGraph3.Tests.DeviceManager
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using Lorlelio.Communication.Implementation;
	using Lorlelio.SmartGraph3.BackgroundServices.DeviceManager.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
	using Lorlelio.Tools.SigAndEnc;
	using SmartGraph3.Tests.Devices;
	using SmartGraph3.Tests.Engine;
	using Xunit;

	/// <summary>
	/// The engine's device manager with the data store, device factory and protocol manager on a
	/// temporary data folder, against the stand-in device over TCP and a serial pty. No USB monitor
	/// and no UDP server (no broadcast leaves a test).
	/// </summary>
	public class DeviceManagerTests : IDisposable
	{
		private readonly EngineParts m_engine = new EngineParts();
		private readonly SG3DeviceManager m_manager;
		/// <summary>
		/// Filled from DeviceStatusChangedEvent on the threads that raise it, so every add and
		/// every read locks the list.
		/// </summary>
		private readonly List<IDeviceStatusEventArgs> m_statuses = new List<IDeviceStatusEventArgs>();
		private readonly List<IProtocolEvent> m_events = new List<IProtocolEvent>();

		public DeviceManagerTests()
		{
			// The manager is set into the engine as well as kept here, and the event handlers are
			// attached before any test starts an action.
			m_engine.DeviceManager = m_manager = new SG3DeviceManager(m_engine);
			m_manager.DeviceStatusChangedEvent += (s, e) => { lock (m_statuses) m_statuses.Add(e); };
			m_engine.ProtocolManager.ProtocolEventAdded += (s, e) => { lock (m_events) m_events.Add(e); };
		}

		public void Dispose()
		{
			// The polling thread is stopped first, so it does not keep running on engine parts
			// that are being disposed.
			m_manager.StopDeviceManagerThread();
			m_engine.Dispose();
		}

		private SG3DeviceManager Manager
		{
			get { return m_manager; }
		}

		private ISG3DataSource Store
		{
			get { return m_engine.DataSource; }
		}

		private IDevice IdentifyStandIn(StandInDevice stand_in)
		{
			// The final argument is passed as true. The store starts empty, so after
			// identification it must hold exactly this one device, matched by its device-specific
			// id.
			Assert.True(Manager.IdentifyDevice(null, "127.0.0.1", (ushort)stand_in.TcpPort, true));
			IDevice device = Assert.Single(Store.GetAllDevices(null));
			Assert.Equal(stand_in.DeviceId, device.ConfigData.DeviceSpecificId);
			return device;
		}

		private void WaitIdle(IDevice device)
		{
			// The busy flag clears when the device's current action ends, and WaitFor polls for
			// that.
			Assert.True(TestEnv.WaitFor(() => !Manager.GetDeviceIsBusy(null, device)), "device action does not end");
		}

		private IProtocolEvent LastEvent(IDevice device)
		{
			// Events for other devices are filtered out by ElementId. Enumerable.Last throws if no
			// event exists for the device.
			lock (m_events)
				return m_events.Last(e => e.EventObject.ElementId == device.SG3DeviceId);
		}

		private List<DeviceStatusEnum> Statuses(IDevice device)
		{
			lock (m_statuses)
				return m_statuses.Where(s => s.DeviceId == device.SG3DeviceId).Select(s => s.Status.StatusEnum).ToList();
		}

		private ISensorValueList StoredValues(ISensorChannel channel)
		{
			ISensorValueList values;
			// Reading from yesterday to tomorrow covers every value a test can have stored.
			Store.ReadSensorValues(null, channel.SG3SensorId, out values, DateTime.Today.AddDays(-1), DateTime.Now.AddDays(1));
			return values;
		}

		[Fact]
		public void NetworkDeviceIsIdentifiedAndItsStoredValuesSaved()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng --sample 1 --store 1 --history 12"))
			{
				IDevice device = IdentifyStandIn(stand_in);
				Assert.Equal(EventTypeEnum.DeviceAdded, LastEvent(device).EventType.EventType);

				// GetData starts the read and returns true at once, so the device is still busy on
				// the next line.
				Assert.True(Manager.GetData(null, device, true));
				// one action per device: a second one is refused while the first runs
				Assert.True(Manager.GetDeviceIsBusy(null, device));
				// Only one action may run per device. The refused Reset returns false and adds a
				// DeviceIsBusy event.
				Assert.False(Manager.Reset(null, device, true));
				Assert.Equal(EventTypeEnum.DeviceIsBusy, LastEvent(device).EventType.EventType);
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceStoredMeasureDataRead, LastEvent(device).EventType.EventType);

				foreach (ISensorChannel channel in Store.GetDeviceBySG3Id(null, device.SG3DeviceId).SensorList)
				{
					ISensorValueList values = StoredValues(channel);
					Assert.True(values.Count >= 12, channel + ": " + values.Count);
					foreach (ISensorValue value in values)
					{
						// Each stored value is matched to the value StandInDevice reported logging
						// at the same Unix second on that channel, compared to 4 decimals.
						uint time = (uint)value.MeasureDateTimeOffset.ToUnixTimeSeconds();
						Assert.Equal(stand_in.WaitReported("LOG", channel.ChannelNr, (t, v) => t == time), value.Value, 4);
					}
				}
				List<DeviceStatusEnum> statuses = Statuses(device);
				Assert.Contains(DeviceStatusEnum.StatusConnecting, statuses);
				Assert.Contains(DeviceStatusEnum.StatusReadingData, statuses);
				Assert.Equal(DeviceStatusEnum.StatusIdle, statuses.Last());
			}
		}

		[Fact]
		public void ClockConfigurationAndResetAreDoneOnTheDevice()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng --clock-offset -7200"))
			{
				IDevice device = IdentifyStandIn(stand_in);

				Assert.True(Manager.SyncClock(null, device, true));
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceClockSynced, LastEvent(device).EventType.EventType);
				Assert.True(stand_in.WaitPrinted("CLOCK "));
				// The sync time must have been written back to the stored device within the last
				// 60 seconds.
				Assert.InRange((DateTimeOffset.Now - Store.GetDeviceBySG3Id(null, device.SG3DeviceId).ConfigData.LastClockSync).TotalSeconds, 0, 60);

				Assert.True(Manager.ReadConfig(null, device, true));
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceConfigRead, LastEvent(device).EventType.EventType);
				// the stand-in holds no valid licence key: reported, and the device shows that licence type
				lock (m_events)
					Assert.Contains(m_events, e => e.EventObject.ElementId == device.SG3DeviceId && e.EventType.EventType == EventTypeEnum.DeviceLicenseInvalid);
				Assert.Equal(SG3License.GetLicenseTypeString(SG3LicenseType.InvalidLicense), Store.GetDeviceBySG3Id(null, device.SG3DeviceId).ConfigData.LicenseTypeString);

				// an edit made on the caller's copy is written to the device and stored
				IDevice edited = Store.GetDeviceBySG3Id(null, device.SG3DeviceId);
				edited.ConfigData.EditedValues.DeviceName = "Hall 7";
				Assert.True(Manager.WriteConfigChanges(null, edited, true));
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceConfigWritten, LastEvent(device).EventType.EventType);
				Assert.Equal("Hall 7", Store.GetDeviceBySG3Id(null, device.SG3DeviceId).ConfigData.DeviceName);
				// The device is read again over a separate connection. This shows that the name
				// reached the device itself and not only the store, and equal CRCs show that both
				// hold the same configuration.
				TcpIpConnection connection = new TcpIpConnection("127.0.0.1", (ushort)stand_in.TcpPort, 3000);
				Assert.True(connection.Open());
				LoggerNGDevice reread = new LoggerNGDevice(null);
				Assert.True(reread.ReadDeviceConfig(null, null, null, null, connection));
				connection.Close();
				Assert.Equal("Hall 7", reread.ConfigData.DeviceName);
				Assert.Equal(reread.ConfigData.ConfigCRC, Store.GetDeviceBySG3Id(null, device.SG3DeviceId).ConfigData.ConfigCRC);

				Assert.True(Manager.Reset(null, device, true));
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceReset, LastEvent(device).EventType.EventType);

				List<DeviceStatusEnum> statuses = Statuses(device);
				Assert.Contains(DeviceStatusEnum.StatusSettingClock, statuses);
				Assert.Contains(DeviceStatusEnum.StatusReadingConfig, statuses);
				Assert.Contains(DeviceStatusEnum.StatusWritingConfig, statuses);
				Assert.Contains(DeviceStatusEnum.StatusReset, statuses);
			}
		}

		[Fact]
		public void ThreadPollsTheDeviceAsItsPollParametersSayUntilStopped()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng --sample 1 --store 1 --history 0"))
			{
				IDevice device = IdentifyStandIn(stand_in);
				// edited as the device dialog does (DeviceEditViewModel)
				IChangeableDeviceAttributes poll = device.ConfigData.EditedValues;
				poll.AutoPollActive = true;
				poll.AutoPollInterval = TimeIVEnum.Int1Sec;
				poll.AutoPollStart = DateTime.Today;
				poll.AutoPollReadStore = false;
				// The poll parameters are saved through the store before the thread starts.
				Store.UpdateDevicePollParams(null, device, true);

				Manager.StartDeviceManagerThread();
				ISensorChannel channel = device.SensorList[0];
				// With a 1 s interval, three stored values show at least three automatic polls.
				Assert.True(TestEnv.WaitFor(() => StoredValues(channel).Count >= 3), "no automatic poll");
				Manager.StopDeviceManagerThread();
				// A poll may still be running when the thread stops, so the test waits until the
				// device is idle before counting.
				WaitIdle(device);

				ISensorValueList values = StoredValues(channel);
				foreach (ISensorValue value in values)
					Assert.False(double.IsNaN(stand_in.WaitReported("CUR", channel.ChannelNr, (t, v) => Math.Abs(v - value.Value) < 1e-4)), value.Value.ToString());
				lock (m_statuses)
					Assert.Contains(m_statuses, s => s.DeviceId == device.SG3DeviceId && s.AutoPollActive && s.Status.NextAutopollTime > DateTime.Now.AddSeconds(-5));

				// 2.5 s spans two 1 s intervals, so an unchanged count shows that polling stopped
				// with the thread.
				Thread.Sleep(2500);
				Assert.Equal(values.Count, StoredValues(channel).Count);
			}
		}

		[Fact]
		public void MaintenanceJobsRunOnTheDevice()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng --sample 60 --store 60 --history 5"))
			{
				IDevice device = IdentifyStandIn(stand_in);
				// The original name is kept so it can be compared after the saved configuration
				// has been written back.
				string name = device.ConfigData.DeviceName;

				// the binary configuration saved to a file, the device changed, the file loaded back
				string cfg = Path.Combine(m_engine.DataDir, "device.cfg");
				Assert.True(Manager.ReadBinaryDeviceConfig(null, device, new BinaryDeviceConfigFile { FileName = cfg }));
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceConfigRead, LastEvent(device).EventType.EventType);
				IDevice edited = Store.GetDeviceBySG3Id(null, device.SG3DeviceId);
				edited.ConfigData.EditedValues.DeviceName = "Hall 7";
				Assert.True(Manager.WriteConfigChanges(null, edited, true));
				WaitIdle(device);
				Assert.Equal("Hall 7", Store.GetDeviceBySG3Id(null, device.SG3DeviceId).ConfigData.DeviceName);
				BinaryDeviceConfigFile saved = new BinaryDeviceConfigFile { FileName = cfg };
				Assert.True(saved.ReadFromDisk(cfg));
				// The saved file still holds the original name, so writing it back must restore
				// that name.
				Assert.True(Manager.WriteBinaryDeviceConfig(null, device, saved));
				WaitIdle(device);
				// written, then identified again: the data store holds what the device now reports
				Assert.Equal(name, Store.GetDeviceBySG3Id(null, device.SG3DeviceId).ConfigData.DeviceName);

				// the device's store cleared: a poll afterwards brings none of its history
				DateTimeOffset cleared_at = DateTimeOffset.Now.AddSeconds(-5);
				Assert.True(Manager.ClearMemory(null, device, true));
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceMemCleared, LastEvent(device).EventType.EventType);
				Assert.True(Manager.GetData(null, device, true));
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceStoredMeasureDataRead, LastEvent(device).EventType.EventType);
				foreach (ISensorChannel channel in device.SensorList)
					Assert.All(StoredValues(channel), v => Assert.True(v.MeasureDateTimeOffset >= cleared_at, v.MeasureDateTimeOffset.ToString()));

				// a firmware image sent in frames and accepted by the device's CRC check
				Assert.True(Manager.UpdateDeviceFirmware(null, device, Firmware(device, 13, 3000)));
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceFirmwareUpdated, LastEvent(device).EventType.EventType);
				Assert.True(stand_in.WaitPrinted("FIRMWARE version=13 size=3000"));
				Assert.Equal(13, Store.GetDeviceBySG3Id(null, device.SG3DeviceId).ConfigData.SoftwareVersion);

				// an update aborted half way (from its progress event, as a user watching it would): the device never takes the image
				Manager.DeviceStatusChangedEvent += (s, e) =>
				{
					// The handler runs on the thread that raises the status and aborts once
					// progress reaches 50 %. The 64 << 10 = 65536-byte image gives the transfer
					// room to pass that point before it ends.
					if (e.Status.StatusEnum == DeviceStatusEnum.StatusUpdatingFirmware && e.Status.PercentComplete >= 50)
						Manager.AbortPoll(null, device);
				};
				Assert.True(Manager.UpdateDeviceFirmware(null, device, Firmware(device, 14, 64 << 10)));
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceFirmwareUpdateError, LastEvent(device).EventType.EventType);
				// The 1000 ms wait returns false if the line is not printed in that time, and the
				// stored version stays 13.
				Assert.False(stand_in.WaitPrinted("FIRMWARE version=14", 1000));
				Assert.Equal(13, Store.GetDeviceBySG3Id(null, device.SG3DeviceId).ConfigData.SoftwareVersion);
			}
		}

		/// <summary>A firmware file for device (random image of size bytes), parsed as the update dialog does.</summary>
		private FirmwareUpdateFile Firmware(IDevice device, byte version, int size)
		{
			byte[] image = new byte[size];
			// The Random is seeded with the size, so a given size always yields the same image
			// bytes.
			new Random(size).NextBytes(image);
			string file = Path.Combine(m_engine.DataDir, "firmware" + version + ".bin");
			File.WriteAllBytes(file, image);
			FirmwareUpdateFile firmware = new FirmwareUpdateFile(device.ConfigData.ProjectNumber, (uint)device.ConfigData.DeviceVariety, version, DateTime.Now);
			string error;
			// If parsing fails, the parser's error text becomes the assertion message.
			Assert.True(firmware.ParseFirmwareFile(file, device, out error), error);
			return firmware;
		}

		[SocatFact]
		public void SerialLoggerIsIdentifiedOnItsPortAndItsValuesSaved()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind logger2c --sample 1 --store 1 --history 5"))
			using (SerialPty pty = new SerialPty(stand_in))
			{
				// The port is marked configured and active and added to the background settings
				// before the manager is asked to poll it.
				SerialPortInfo port = new SerialPortInfo(pty.Path) { IsConfigured = true, IsActive = true };
				m_engine.BackgroundSettings.SerialPortConfig.ConfiguredSerialPorts.Add(port);

				// Identification and the data read both start from this single call, so the device
				// is already in the store when the call returns.
				Assert.True(Manager.GetSerialDeviceData(null, port, true));
				IDevice device = Assert.Single(Store.GetAllDevices(null));
				Assert.Equal(stand_in.DeviceId, device.ConfigData.DeviceSpecificId);
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceStoredMeasureDataRead, LastEvent(device).EventType.EventType);
				ISensorValueList values = StoredValues(device.SensorList.GetSensorByChannelNr(1));
				Assert.True(values.Count >= 5, values.Count.ToString());
				foreach (ISensorValue value in values)
				{
					uint time = (uint)value.MeasureDateTimeOffset.ToUnixTimeSeconds();
					// the logger logs raw 16-bit readings; the channel spreads them over -30..70 °C
					Assert.Equal(-30 + stand_in.WaitReported("LOG", 1, (t, v) => t == time) * 100 / 65535, value.Value, 4);
				}

				// the logger's configuration changed on the device (its name, by another program): the
				// stored device takes it and the next poll's values go to its channels
				long last = values.Max(v => v.MeasureDateTimeOffset.ToUnixTimeSeconds());
				// This device has the same id but a new name and its own pty, so the store must
				// update the existing device instead of adding one.
				using (StandInDevice renamed = new StandInDevice("--kind logger2c --sample 1 --store 1 --history 5 --name Cellar --id " + stand_in.DeviceId))
				using (SerialPty renamed_pty = new SerialPty(renamed))
				{
					// The test waits until the renamed device has logged past the last stored
					// time, so the poll has a new value to bring.
					Assert.False(double.IsNaN(renamed.WaitReported("LOG", 1, (t, v) => t > last)));
					// This port is passed without the configured and active flags, unlike the
					// first poll.
					Assert.True(Manager.GetSerialDeviceData(null, new SerialPortInfo(renamed_pty.Path), true));
					WaitIdle(device);
					Assert.Equal(EventTypeEnum.DeviceStoredMeasureDataRead, LastEvent(device).EventType.EventType);
					Assert.Equal("Cellar", Store.GetDeviceBySG3Id(null, device.SG3DeviceId).ConfigData.DeviceName);
					Assert.Contains(StoredValues(device.SensorList.GetSensorByChannelNr(1)), v => v.MeasureDateTimeOffset.ToUnixTimeSeconds() > last);
				}
			}
		}

		[SocatFact]
		public void SerialLoggerConfigurationIsWrittenToTheDevice()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind logger4c"))
			using (SerialPty pty = new SerialPty(stand_in))
			{
				Assert.True(Manager.IdentifySerialDevice(null, new SerialPortInfo(pty.Path), true));
				IDevice device = Assert.Single(Store.GetAllDevices(null));

				// the device dialog's edits, on a copy the data store hands out
				IDevice edited = Store.GetDeviceBySG3Id(null, device.SG3DeviceId);
				edited.ConfigData.EditedValues.DeviceName = "Cellar";
				// The interval is read back from the device below as the unsigned value 30u.
				edited.ConfigData.EditedValues.SampleInterval = 30;
				Assert.True(Manager.WriteConfigChanges(null, edited, true));
				WaitIdle(device);
				Assert.Equal(EventTypeEnum.DeviceConfigWritten, LastEvent(device).EventType.EventType);
				// The pty is opened again only after WaitIdle, once the manager's write has
				// finished with it.
				SerialConnection connection = new SerialConnection(pty.Path, 3000);
				Assert.True(connection.Open());
				Logger_4CDevice reread = new Logger_4CDevice(null);
				Assert.True(reread.ReadDeviceConfig(null, null, null, null, connection));
				connection.Close();
				Assert.Equal("Cellar", reread.ConfigData.DeviceName);
				Assert.Equal(30u, reread.ConfigData.SampleInterval);
				Assert.Equal(reread.ConfigData.ConfigCRC, Store.GetDeviceBySG3Id(null, device.SG3DeviceId).ConfigData.ConfigCRC);
			}
		}
	}
}
