namespace SmartGraph3.Tests.Devices
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using Lorlelio.Communication.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
	using Xunit;
	using Xunit.Abstractions;

	/// <summary>
	/// The device classes of 003 talking the binary frames over 001's connections to the stand-in
	/// device (stubs/StandInDevice), over TCP and over a serial pty.
	/// </summary>
	public class DeviceProtocolTests
	{
		private readonly ITestOutputHelper m_out;

		public DeviceProtocolTests(ITestOutputHelper output)
		{
			m_out = output;
		}

		private static TcpIpConnection Connect(StandInDevice stand_in, uint timeout = 3000)
		{
			TcpIpConnection connection = new TcpIpConnection("127.0.0.1", (ushort)stand_in.TcpPort, timeout);
			Assert.True(connection.Open());
			return connection;
		}

		[Fact]
		public void NetworkLoggerIsIdentifiedAndItsConfigurationReadAndWritten()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng --sample 2 --store 5 --history 0"))
			{
				TcpIpConnection connection = Connect(stand_in);
				ulong id = 0;
				ushort crc = 0;
				Assert.True(L2PDevice.GetDeviceId(null, null, connection, ref id, ref crc));
				Assert.Equal(stand_in.DeviceId, id);

				LoggerNGDevice device = new LoggerNGDevice(null);
				Assert.True(device.ReadDeviceConfig(null, null, null, null, connection), device.LastErrorDetail);
				Assert.Equal(DeviceTypeEnum.LoggerNGDevice, device.DeviceType);
				Assert.Equal(id, device.ConfigData.DeviceSpecificId);
				Assert.Equal(crc, device.ConfigData.ConfigCRC);
				Assert.Equal(2u, device.ConfigData.SampleInterval);
				Assert.Equal(5u, device.ConfigData.StoreInterval);
				Assert.Equal(new ushort[] { 100, 200 }, device.SensorList.Select(c => c.ChannelNr).ToArray());
				Assert.Equal(SensorTypeEnum.Temperature, device.SensorList[0].STypeInfo.STypeEnum);
				Assert.Equal(UnitTypeEnum.Percent, device.SensorList[1].STypeInfo.SensorUnit.UTypeEnum);
				Assert.Equal("Humidity", device.SensorList[1].ChannelGroupConfigData.SensorName);
				Assert.Equal((ushort)stand_in.TcpPort, device.L2PConfigData.DeviceTCPPort);

				// an edited name and store interval are written, saved in the device and read back by a new object
				device.ConfigData.EditedValues.DeviceName = "Hall 3";
				device.ConfigData.EditedValues.StoreInterval = 7;
				Assert.True(device.WriteDeviceConfig(null, connection), device.LastErrorDetail);
				Assert.False(device.ConfigData.ConfigurationDataChanged);
				LoggerNGDevice reread = new LoggerNGDevice(null);
				Assert.True(reread.ReadDeviceConfig(null, null, null, null, connection), reread.LastErrorDetail);
				Assert.Equal("Hall 3", reread.ConfigData.DeviceName);
				Assert.Equal(7u, reread.ConfigData.StoreInterval);
				Assert.NotEqual(crc, reread.ConfigData.ConfigCRC);
				Assert.False(reread.CompareToDevice(device));
				connection.Close();
			}
		}

		[Fact]
		public void CurrentAndStoredValuesMatchWhatTheDeviceLogged()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng --sample 1 --store 1 --history 12"))
			{
				TcpIpConnection connection = Connect(stand_in);
				LoggerNGDevice device = new LoggerNGDevice(null);
				Assert.True(device.ReadDeviceConfig(null, null, null, null, connection), device.LastErrorDetail);

				DateTime meas_time = DateTime.Now;
				Assert.True(device.GetCurrentData(null, connection, meas_time), device.LastErrorDetail);
				foreach (var cur in stand_in.Reported("CUR"))
				{
					ISensorValue value = device.SensorList.GetSensorByChannelNr(cur.Item2).SensorValuesFromDevice.Single();
					Assert.Equal(cur.Item3, value.Value, 4);
				}
				foreach (ISensorChannel channel in device.SensorList)
					channel.SensorValuesFromDevice.Clear();

				Assert.True(device.GetStoredData(null, null, null, null, connection, DateTime.MinValue), device.LastErrorDetail);
				var logged = stand_in.Reported("LOG");
				Assert.True(logged.Count >= 24);
				int fetched = device.SensorList.Sum(c => c.SensorValuesFromDevice.Count);
				Assert.True(fetched >= 24 && fetched <= logged.Count, fetched + " of " + logged.Count);
				foreach (ISensorChannel channel in device.SensorList)
				{
					foreach (ISensorValue value in channel.SensorValuesFromDevice)
					{
						uint t = (uint)value.MeasureDateTimeOffset.ToUnixTimeSeconds();
						var log = logged.Single(l => l.Item1 == t && l.Item2 == channel.ChannelNr);
						Assert.Equal(log.Item3, value.Value, 4);
					}
				}
				connection.Close();
			}
		}

		[Fact]
		public void ClockIsSetAndReadBack()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng --clock-offset -7200"))
			{
				TcpIpConnection connection = Connect(stand_in);
				LoggerNGDevice device = new LoggerNGDevice(null);
				DateTime before;
				Assert.True(device.GetClock(null, connection, out before));
				Assert.InRange((DateTime.UtcNow - before).TotalSeconds, 7190, 7210);

				Assert.True(device.SyncClock(null, connection), device.LastErrorDetail);
				DateTime after;
				Assert.True(device.GetClock(null, connection, out after));
				Assert.InRange((after - DateTime.UtcNow).TotalSeconds, -3, 3);
				Assert.True(stand_in.WaitPrinted("CLOCK "));
				connection.Close();
			}
		}

		[Fact]
		public void AnswerWithWrongChecksumOrCutShortIsRefused()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind loggerng"))
			{
				ulong id = 0;
				ushort crc = 0;
				foreach (string fault in new[] { "fault crc", "fault short" })
				{
					TcpIpConnection connection = Connect(stand_in, 1000);
					stand_in.Command(fault);
					Assert.False(L2PDevice.GetDeviceId(null, null, connection, ref id, ref crc));
					Assert.Equal(0UL, id);
					connection.Close();
				}
				TcpIpConnection healthy = Connect(stand_in, 1000);
				Assert.True(L2PDevice.GetDeviceId(null, null, healthy, ref id, ref crc));
				healthy.Close();
			}
		}

		[Fact]
		public void SerialLoggerIsIdentifiedOverAPty()
		{
			if (!File.Exists("/usr/bin/socat"))
			{
				m_out.WriteLine("socat is missing: serial pty test skipped");
				return;
			}
			Assert.True((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").Contains("libtiocmshim.so"),
						"run the tests with LD_PRELOAD=stubs/ptyshim/libtiocmshim.so (see README): Mono's SerialPort needs it on a pty");
			string pty = Path.Combine(Path.GetTempPath(), "sg3_logger_" + Guid.NewGuid().ToString("N"));
			using (StandInDevice stand_in = new StandInDevice("--kind logger2c --sample 1 --store 1"))
			using (Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + pty + " tcp:127.0.0.1:" + stand_in.TcpPort) { UseShellExecute = false }))
			{
				try
				{
					for (int i = 0; i < 50 && !File.Exists(pty); i++)
						Thread.Sleep(100);
					SerialConnection connection = new SerialConnection(pty, 2000);
					Assert.True(connection.Open(), connection.LastErrorDetail);

					ulong id = 0;
					ushort type = 0;
					Assert.True(new LoggerDevice(null).GetDeviceId(connection, ref id, ref type));
					Assert.Equal((ushort)5, type);
					Assert.Equal(stand_in.DeviceId, id);

					Logger_2CDevice logger = new Logger_2CDevice(null);
					Assert.True(logger.ReadDeviceConfig(null, null, null, null, connection), logger.LastErrorDetail);
					Assert.Equal(2, logger.SensorList.Count);
					Assert.Equal(UnitTypeEnum.DegC, logger.SensorList[0].STypeInfo.SensorUnit.UTypeEnum);
					Assert.True(logger.GetCurrentData(null, connection, DateTime.Now), logger.LastErrorDetail);
					var cur = stand_in.Reported("CUR").First(c => c.Item2 == 1);
					// the logger sends its raw 16-bit reading; the channel spreads it over -30..70 °C
					Assert.Equal(-30 + cur.Item3 * 100 / 65535, logger.SensorList[0].SensorValuesFromDevice.Single().Value, 6);
					connection.Close();
				}
				finally
				{
					socat.Kill();
				}
			}
		}
	}
}
