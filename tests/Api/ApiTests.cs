/*
 * Runs the SOAP API server over an engine whose data store holds the demo data, and queries it
 * through a channel built from the ISmartGraph3API contract over BasicHttpBinding. The test sets a
 * free port in the program settings, constructs and starts the server, and reads the device list,
 * device information, measure values, alarm history and last value time. It then asks for an
 * unknown id to get a fault, and finally checks that StopAPI frees the port. A new engine is
 * created for each test and disposed in Dispose.
 */
namespace SmartGraph3.Tests.Api
{
	using System;
	using System.Linq;
	using System.ServiceModel;
	using Lorlelio.SmartGraph3.BackgroundServices.SmartGraph3API.Implementation;
	using SmartGraph3.Tests.Engine;
	using Xunit;

	/// <summary>
	/// The SOAP API over a data store holding the demo data, queried by a client built from the
	/// same contract.
	/// </summary>
	public class ApiTests : IDisposable
	{
		/// <summary>
		/// The API takes and returns ids as strings, so the demo Guids are converted once here for
		/// the comparisons below.
		/// </summary>
		private static readonly string DemoDeviceId = DataStoreTests.DemoDeviceId.ToString();
		private static readonly string DemoTemperatureId = DataStoreTests.DemoTemperatureId.ToString();

		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own engine, and Dispose
		/// releases it.
		/// </summary>
		private readonly EngineParts m_engine = new EngineParts();

		public void Dispose()
		{
			m_engine.Dispose();
		}

		[Fact]
		public void ApiAnswersFromTheDataStoreUntilStopped()
		{
			m_engine.DataSource.InstallDemoData(null);
			ushort port = TestEnv.FreePort();
			// The port is set before the server is constructed and started, so the endpoint below
			// can be built from the same number.
			m_engine.BackgroundSettings.ProgramSettings.SG3APIPort = port;
			SmartGraph3APIServer server = new SmartGraph3APIServer(m_engine);
			server.StartAPI();
			try
			{
				ChannelFactory<ISmartGraph3API> factory = new ChannelFactory<ISmartGraph3API>(new BasicHttpBinding(),
					new EndpointAddress(String.Format("http://127.0.0.1:{0}/SmartGraph3API/", port)));
				ISmartGraph3API client = factory.CreateChannel();

				// Assert.Single also checks that the demo data holds exactly one device, and it
				// returns that device for the checks that follow.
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
				// Asking for 12:00 to 13:00 returns readings at both ends, so the range includes
				// both of its bounds.
				Assert.Equal(today.AddHours(12), values.First().MeasureTime);
				Assert.Equal(21.1, values.First().Value);
				Assert.Equal(today.AddHours(13), values.Last().MeasureTime);

				// no varying limits stored: the group's fixed limit applies from the start of the range
				GetAlarmSettingsHistoryResponse alarms = client.GetAlarmSettingsHistory(new GetAlarmSettingsHistoryRequest(demo.DeviceId,
					DemoTemperatureId, today, today.AddDays(1)));
				Assert.Equal(today, Assert.Single(alarms.AlarmMaxValue).ValidFrom);

				Assert.Equal(today.AddHours(17), client.GetLastValueTimeForDevice(new GetLastValueTimeForDeviceRequest(demo.DeviceId)).DeviceLastValueTime);

				// ThrowsAny also accepts subclasses such as FaultException<T>, so the test does
				// not depend on whether the server sends a typed fault.
				FaultException fault = Assert.ThrowsAny<FaultException>(() =>
					client.GetLastValueTimeForDevice(new GetLastValueTimeForDeviceRequest(Guid.NewGuid().ToString())));
				Assert.Contains("unknown device id", fault.Message);
				// Abort drops the client channel without a closing exchange, before the server is
				// stopped in finally.
				factory.Abort();
			}
			finally
			{
				// This runs in finally so the server stops even when an assertion fails, and the
				// port is not left listening for later tests.
				server.StopAPI();
			}
			Assert.False(TestEnv.Listens(port));
		}
	}
}
