/*
 * Tests DataStore on the temporary data folder of an EngineParts. Each test installs the demo data
 * through an SG3GuiClient and then lists, reads, changes, saves or deletes it. Data change events
 * arrive on other threads, so WatchDataChanges collects them under a lock, and WaitFor polls that
 * list before the test looks at what the event announced. One test reads the device back through a
 * second DataStore on the same engine, showing the change reached the folder.
 */
namespace SmartGraph3.Tests.Engine
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using Lorlelio.SmartGraph3.BackgroundServices.DataSource.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
	using Xunit;

	public class DataStoreTests : IDisposable
	{
		/// <summary>
		/// These are the ids of the demo device and its temperature channel as InstallDemoData
		/// creates them, and the tests look both up by these ids.
		/// </summary>
		internal static readonly Guid DemoDeviceId = new Guid("E95E9D53-9424-422E-8F4F-F3D747FE1678");
		internal static readonly Guid DemoTemperatureId = new Guid("600590E2-3580-418E-A705-E18D95B03CDE");

		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own engine and data
		/// folder, which Dispose removes.
		/// </summary>
		private readonly EngineParts m_engine = new EngineParts();
		private readonly SG3GuiClient m_client = new SG3GuiClient(true);

		public void Dispose()
		{
			m_engine.Dispose();
		}

		private ISG3DataSource Store
		{
			get { return m_engine.DataSource; }
		}

		/// <summary>
		/// Collects the data change events (they come on their own threads).
		/// </summary>
		private List<IDeviceDataChangeEventArgs> WatchDataChanges(ISG3DataSource store)
		{
			var events = new List<IDeviceDataChangeEventArgs>();
			// The lock is needed because the handler runs on event threads while WaitFor reads the
			// list from the test thread.
			store.DataChangeEvent += (sender, e) => { lock (events) { events.Add(e); } };
			return events;
		}

		private static void WaitFor(List<IDeviceDataChangeEventArgs> events, DeviceEventTypeEnum event_type)
		{
			// Only events of the given type for the demo device count. TestEnv.WaitFor polls every
			// 100 ms for up to its default of 30 s.
			Assert.True(TestEnv.WaitFor(() => { lock (events) return events.Any(e => e.EventType == event_type && e.DeviceId == DemoDeviceId); }),
				"no data change event " + event_type);
		}

		[Fact]
		public void DemoDataIsListedWithItsFirstAndLastValueTimes()
		{
			Store.InstallDemoData(m_client);

			IDevice demo = Assert.Single(Store.GetAllDevices(m_client));
			Assert.Equal(DemoDeviceId, demo.SG3DeviceId);
			Assert.Equal("DemoLogger", demo.ConfigData.DeviceName);
			Assert.Equal(2, demo.SensorList.Count);

			ISensorValueList all;
			// Reading from yesterday to two days ahead yields 37 values, so index 36 is the last
			// one.
			Assert.True(Store.ReadSensorValues(m_client, DemoTemperatureId, out all, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(2)));
			Assert.Equal(37, all.Count);
			Assert.Equal(21.3, all[0].Value);
			Assert.Equal(22.5, all[36].Value);

			ISensorChannel channel = Store.GetChannelBySG3ChannelId(m_client, DemoTemperatureId);
			DateTime first = DateTime.MinValue, last = DateTime.MinValue;
			Assert.True(Store.GetFirstValueDateTimeForSensor(channel, ref first));
			Assert.True(Store.GetLastValueDateTimeForSensor(channel, ref last));
			// The times from GetFirst and GetLast must equal the two ends of the list read above.
			Assert.Equal(all.First().MeasureTime, first);
			Assert.Equal(all.Last().MeasureTime, last);
		}

		[Fact]
		public void DeviceSetIsReadBackByNewDataStoreFromDisk()
		{
			Store.InstallDemoData(m_client);
			List<IDeviceDataChangeEventArgs> events = WatchDataChanges(Store);
			IDevice demo = Store.GetDeviceBySG3Id(m_client, DemoDeviceId);
			demo.ConfigData.CurrentValues.DeviceName = "Cellar";
			demo.ConfigData.CurrentValues.AutoPollActive = true;
			demo.ConfigData.CurrentValues.AutoPollInterval = TimeIVEnum.Int10Min;

			Assert.True(Store.SetDevice(m_client, demo, true));
			// The config changed event is awaited before the second store reads the folder.
			WaitFor(events, DeviceEventTypeEnum.EventTypeDeviceConfigChanged);

			// The second store shares the engine and therefore DataDir, so it sees only what Store
			// wrote to disk.
			DataStore new_store = new DataStore(m_engine);
			IDevice read_back = new_store.GetDeviceBySG3Id(m_client, DemoDeviceId);
			Assert.Equal("Cellar", read_back.ConfigData.DeviceName);
			Assert.Equal(TimeIVEnum.Int10Min, read_back.ConfigData.AutoPollInterval);
			Assert.Equal(DemoTemperatureId, read_back.SensorList[0].SG3SensorId);
			// The two times start at opposite extremes, so their equality shows that both calls
			// wrote a value.
			DateTime last = DateTime.MinValue, expected = DateTime.MaxValue;
			Assert.True(new_store.GetLastValueDateTimeForDevice(read_back, ref last));
			Assert.True(Store.GetLastValueDateTimeForDevice(demo, ref expected));
			Assert.Equal(expected, last);
		}

		[Fact]
		public void SavingValuesRaisesDataChangeAndMovesTheLastValue()
		{
			Store.InstallDemoData(m_client);
			List<IDeviceDataChangeEventArgs> events = WatchDataChanges(Store);
			IDevice demo = Store.GetDeviceBySG3Id(m_client, DemoDeviceId);
			// The value is dated tomorrow at 08:00 UTC, and the test expects it to become the
			// sensor's last value.
			DateTimeOffset later = new DateTimeOffset(DateTime.Today.AddDays(1).AddHours(8), TimeSpan.Zero);
			demo.SensorList[0].SensorValuesFromDevice.Add(new SensorValue { MeasureDateTimeOffset = later, Value = 19.5 });

			Assert.True(Store.SaveSensorValues(m_client, demo));
			WaitFor(events, DeviceEventTypeEnum.EventTypeNewDataForDevice);

			// SaveSensorValues empties the list of values taken from the device once they are
			// stored.
			Assert.Empty(demo.SensorList[0].SensorValuesFromDevice);
			ISensorValue last_value = new SensorValue();
			Assert.True(Store.GetLastValueForSensor(demo.SensorList[0], ref last_value));
			Assert.Equal(19.5, last_value.Value);
			Assert.Equal(later, last_value.MeasureDateTimeOffset);
		}

		/// <summary>
		/// With the default of 5 backups, the sixth deletion of the same device folder prunes the
		/// oldest backup.
		/// </summary>
		[Fact]
		public void DeletedDeviceIsKeptAsNumberedBackupAndOldBackupsArePruned()
		{
			List<IProtocolEvent> protocol = new List<IProtocolEvent>();
			m_engine.ProtocolManager.ProtocolEventAdded += (sender, e) => protocol.Add(e);
			string type_dir = null;
			// The loop runs six rounds of install and delete on the same device, and each deletion
			// leaves a numbered backup folder.
			for (int n = 1; n <= 6; n++)
			{
				Store.InstallDemoData(m_client);
				IDevice demo = Store.GetDeviceBySG3Id(m_client, DemoDeviceId);
				type_dir = Path.Combine(m_engine.DataDir, demo.DirectoryName());
				Assert.True(Store.DeleteDevice(m_client, demo));
				Assert.Empty(Store.GetAllDevices(m_client));
			}

			// Range(2, 5) yields 2 to 6, formatted with d10 as Device_00000001_0000000002.bak
			// through Device_00000001_0000000006.bak. So backup 1 was pruned by the sixth
			// deletion, and five remain.
			string[] backups = Directory.GetDirectories(type_dir).Select(Path.GetFileName).OrderBy(s => s).ToArray();
			Assert.Equal(Enumerable.Range(2, 5).Select(i => String.Format("Device_00000001_{0:d10}.bak", i)), backups);
			// There is one DeviceRemoved protocol event per deletion, which makes six.
			Assert.Equal(6, protocol.Count(e => e.EventType.EventType == EventTypeEnum.DeviceRemoved && e.EventObject.ElementId == DemoDeviceId));
			ISensorValueList values;
			// Once the device is deleted, reading its temperature channel fails even over the
			// whole time range.
			Assert.False(Store.ReadSensorValues(m_client, DemoTemperatureId, out values, DateTime.MinValue, DateTime.MaxValue));
		}
	}
}
