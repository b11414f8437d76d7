/*
 * Runs the device classes against a StandInDevice process over a loopback TcpIpConnection. Each
 * test starts its own process inside a using block, so the process is stopped when the test ends.
 * Connect opens a connection to the port the process reported. The first test checks that the id
 * from GetDeviceId matches the one the process announced, and that ReadDeviceConfig returns what
 * the command line set. The second test injects faulty answers, expects them to be refused, and
 * then expects a healthy answer.
 */
namespace SmartGraph3.Tests.Devices
{
	using System.Linq;
	using Lorlelio.Communication.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
	using Xunit;

	/// <summary>
	/// The device classes of 003 talking the binary frames over 001's TCP connection to the stand-in
	/// device (stubs/StandInDevice).
	/// </summary>
	public class DeviceProtocolTests
	{
		/// <summary>
		/// The TcpPort reported by the process is cast to ushort. The test fails right here if Open
		/// fails, so callers always get an open connection.
		/// </summary>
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
				// The id and crc come back through ref. The crc is compared with the
				// configuration's CRC further down.
				Assert.True(L2PDevice.GetDeviceId(null, null, connection, ref id, ref crc));
				Assert.Equal(stand_in.DeviceId, id);

				LoggerNGDevice device = new LoggerNGDevice(null);
				Assert.True(device.ReadDeviceConfig(null, null, null, null, connection), device.LastErrorDetail);
				Assert.Equal(id, device.ConfigData.DeviceSpecificId);
				Assert.Equal(crc, device.ConfigData.ConfigCRC);
				// "--sample 2 --store 5" on the command line give the 2 and 5 expected here.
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
						// The id is reset before every try, so the check after the loop shows the
						// refused call left the id at 0.
						id = 0;
						refused = !L2PDevice.GetDeviceId(null, null, connection, ref id, ref crc);
						connection.Close();
					}
					Assert.True(refused, fault);
					Assert.Equal(0UL, id);
				}
				// After both faults, a fresh connection must read the id successfully again.
				TcpIpConnection healthy = Connect(stand_in, 1000);
				Assert.True(L2PDevice.GetDeviceId(null, null, healthy, ref id, ref crc));
				healthy.Close();
			}
		}
	}
}
