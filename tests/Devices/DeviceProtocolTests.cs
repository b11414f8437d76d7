namespace SmartGraph3.Tests.Devices
{
	using System;
	using System.Linq;
	using Lorlelio.Communication.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
	using Xunit;

	/// <summary>
	/// The device classes of 003 talking the binary frames over 001's connections to the stand-in
	/// device (stubs/StandInDevice), over TCP and over a serial pty.
	/// </summary>
	public class DeviceProtocolTests
	{
		private static TcpIpConnection Connect(StandInDevice stand_in, uint timeout = 3000)
		{
			TcpIpConnection connection = new TcpIpConnection("127.0.0.1", (ushort)stand_in.TcpPort, timeout);
			Assert.True(connection.Open());
			return connection;
		}

		[Fact]
		public void NetworkLoggerIsIdentifiedAndItsConfigurationRead()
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
				Assert.Equal(id, device.ConfigData.DeviceSpecificId);
				Assert.Equal(crc, device.ConfigData.ConfigCRC);
				Assert.Equal(2u, device.ConfigData.SampleInterval);
				Assert.Equal(5u, device.ConfigData.StoreInterval);
				Assert.Equal(new ushort[] { 100, 200 }, device.SensorList.Select(c => c.ChannelNr).ToArray());
				Assert.Equal(SensorTypeEnum.Temperature, device.SensorList[0].STypeInfo.STypeEnum);
				Assert.Equal(UnitTypeEnum.Percent, device.SensorList[1].STypeInfo.SensorUnit.UTypeEnum);
				Assert.Equal("Humidity", device.SensorList[1].ChannelGroupConfigData.SensorName);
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

				Assert.True(device.GetCurrentData(null, connection, DateTime.Now), device.LastErrorDetail);
				foreach (ISensorChannel channel in device.SensorList)
				{
					Assert.Equal(stand_in.WaitReported("CUR", channel.ChannelNr, (t, v) => true), channel.SensorValuesFromDevice.Single().Value, 4);
					channel.SensorValuesFromDevice.Clear();
				}

				Assert.True(device.GetStoredData(null, null, null, null, connection, DateTime.MinValue), device.LastErrorDetail);
				Assert.True(device.SensorList.Sum(c => c.SensorValuesFromDevice.Count) >= 24);
				foreach (ISensorChannel channel in device.SensorList)
				{
					foreach (ISensorValue value in channel.SensorValuesFromDevice)
					{
						uint time = (uint)value.MeasureDateTimeOffset.ToUnixTimeSeconds();
						Assert.Equal(stand_in.WaitReported("LOG", channel.ChannelNr, (t, v) => t == time), value.Value, 4);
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
					stand_in.Command(fault);
					// the fault spoils the first answer after the stand-in has read it: no wait, ask until one is refused
					bool refused = false;
					for (int i = 0; i < 20 && !refused; i++)
					{
						TcpIpConnection connection = Connect(stand_in, 1000);
						id = 0;
						refused = !L2PDevice.GetDeviceId(null, null, connection, ref id, ref crc);
						connection.Close();
					}
					Assert.True(refused, fault);
					Assert.Equal(0UL, id);
				}
				TcpIpConnection healthy = Connect(stand_in, 1000);
				Assert.True(L2PDevice.GetDeviceId(null, null, healthy, ref id, ref crc));
				healthy.Close();
			}
		}

		[SocatFact]
		public void SerialLoggerIsIdentifiedOverAPty()
		{
			using (StandInDevice stand_in = new StandInDevice("--kind logger2c --sample 1 --store 1"))
			using (SerialPty pty = new SerialPty(stand_in))
			{
				SerialConnection connection = new SerialConnection(pty.Path, 2000);
				Assert.True(connection.Open(), connection.LastErrorDetail);

				ulong id = 0;
				ushort type = 0;
				Assert.True(new LoggerDevice(null).GetDeviceId(connection, ref id, ref type));
				Assert.Equal((ushort)5, type);
				Assert.Equal(stand_in.DeviceId, id);

				Logger_2CDevice logger = new Logger_2CDevice(null);
				Assert.True(logger.ReadDeviceConfig(null, null, null, null, connection), logger.LastErrorDetail);
				Assert.Equal(UnitTypeEnum.DegC, logger.SensorList[0].STypeInfo.SensorUnit.UTypeEnum);
				connection.Close();
			}
		}
	}
}
