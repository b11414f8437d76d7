/*
 * Checks the sensor value model. SensorValueFile writes fixed-length records to a day file, making
 * the missing folders on the first write. A repeated time with an equal value is skipped, and a
 * repeated time with another value or an error overwrites the record in place. Records are read
 * back by an inclusive time range, or as the last record. SensorValue's byte form round-trips and
 * refuses a damaged record, and StatisticsCalculator summarises a short series while leaving out
 * erroneous values. The L2P config maps a channel number and unit text to sensor and unit types,
 * also under a Turkish culture.
 */
namespace SmartGraph3.Tests.Models
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Threading;
	using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
	using SmartGraph3.Tests.Engine;
	using Xunit;

	public class ModelTests : IDisposable
	{
		private readonly TempDir m_temp = new TempDir();

		public void Dispose()
		{
			m_temp.Dispose();
		}

		private static SensorValue Value(DateTimeOffset time, double value)
		{
			return new SensorValue { MeasureDateTimeOffset = time, ErrorCode = 0, Value = value };
		}

		private static ISensorValueList ReadAll(string file_name, DateTime start, DateTime end)
		{
			ISensorValueList values = new SensorValueList();
			// Asserted here, so every range read also checks that ReadSensorValues reported
			// success while filling the fresh list.
			Assert.True(new SensorValueFile().ReadSensorValues(null, file_name, start, end, values));
			return values;
		}

		[Fact]
		public void SensorValuesWrittenAndReadBackByRange()
		{
			string file_name = Path.Combine(m_temp.Path, "Data", "2024", "03", "05.dat");
			DateTimeOffset t0 = new DateTimeOffset(2024, 3, 5, 11, 0, 0, TimeSpan.Zero);
			SensorValueFile file = new SensorValueFile();
			// the missing folders are made on the first write
			for (int i = 0; i < 4; i++)
				Assert.True(file.WriteSensorValue(null, file_name, Value(t0.AddMinutes(10 * i), 20 + i)));
			// CloseFile after each write step, so the next step and the size checks below work on
			// the file as written.
			file.CloseFile();

			// the same time with the same value is not written twice
			Assert.True(file.WriteSensorValue(null, file_name, Value(t0.AddMinutes(10), 21)));
			file.CloseFile();
			// Four records of SensorValue.ByteLength each: the repeat of minute 10 with value 21
			// added none.
			Assert.Equal(4 * SensorValue.ByteLength, new FileInfo(file_name).Length);

			// the same time with another value or an error replaces the record in place
			Assert.True(file.WriteSensorValue(null, file_name, Value(t0.AddMinutes(20), 25.5)));
			file.CloseFile();
			SensorValue failed = Value(t0.AddMinutes(30), 23);
			failed.ErrorCode = 4;
			Assert.True(file.WriteSensorValue(null, file_name, failed));
			file.CloseFile();
			// Still four records: minute 20 now holds 25.5 and minute 30 holds error code 4, each
			// in its old slot.
			Assert.Equal(4 * SensorValue.ByteLength, new FileInfo(file_name).Length);

			// a range takes the values from start to end, both included, in file order
			ISensorValueList range = ReadAll(file_name, t0.AddMinutes(10).LocalDateTime, t0.AddMinutes(30).LocalDateTime);
			Assert.Equal(3, range.Count);
			Assert.Equal(new[] { 21, 25.5, 23 }, new[] { range[0].Value, range[1].Value, range[2].Value });
			Assert.Equal(t0.AddMinutes(20), range[1].MeasureDateTimeOffset);
			// IsValid follows ErrorCode: zero for the replaced value, 4 for the failed one.
			Assert.True(range[1].IsValid);
			Assert.False(range[2].IsValid);
			Assert.Equal(4, range[2].ErrorCode);

			// no limits read everything; first and last value come from the file's ends
			Assert.Equal(4, ReadAll(file_name, DateTime.MinValue, DateTime.MaxValue).Count);
			ISensorValue last = null;
			Assert.True(file.ReadLastValue(null, file_name, ref last));
			Assert.Equal(t0.AddMinutes(30), last.MeasureDateTimeOffset);
			file.CloseFile();
		}

		[Fact]
		public void DamagedRecordIsRefused()
		{
			// A one-hour offset rather than UTC, to show the offset survives the byte form.
			byte[] record = Value(new DateTimeOffset(2024, 3, 5, 11, 0, 0, TimeSpan.FromHours(1)), 1.5).ToByteArray();
			SensorValue copy = new SensorValue();
			Assert.True(copy.FromByteArray(record));
			Assert.Equal(TimeSpan.FromHours(1), copy.MeasureDateTimeOffset.Offset);
			// Changing this one byte makes FromByteArray return false instead of a value.
			record[19] = 7;
			Assert.False(new SensorValue().FromByteArray(record));
		}

		[Fact]
		public void StatisticsOfAShortSeries()
		{
			StatisticsCalculator stat = new StatisticsCalculator(1);
			Assert.Equal("", stat.GetAvg());
			DateTimeOffset t0 = new DateTimeOffset(2024, 3, 5, 11, 0, 0, TimeSpan.Zero);
			double[] series = { 4, 2, 4, 4, 5, 5, 7, 9, 9 };
			for (int i = 0; i < series.Length; i++)
				stat.AddValue(Value(t0.AddMinutes(i), series[i]));
			SensorValue failed = Value(t0.AddMinutes(20), 1000);
			failed.ErrorCode = 1;
			// Error code 1 keeps this 1000 out of every statistic: the count stays at nine and the
			// maximum at 9.
			stat.AddValue(failed);

			Assert.Equal(9, stat.NumValues);
			// The values sum to 4+2+4+4+5+5+7+9+9 = 49 over nine values.
			Assert.Equal(49.0 / 9, stat.Avg, 10);
			Assert.Equal(2, stat.Min);
			Assert.Equal(9, stat.Max);
			// The minimum 2 is the value at minute 1, and times are compared as local long-time
			// strings.
			Assert.Equal(t0.AddMinutes(1).LocalDateTime.ToString("T"), stat.GetMinTime());
			// the first of two equal maxima keeps its time
			Assert.Equal(t0.AddMinutes(7).LocalDateTime.ToString("T"), stat.GetMaxTime());
			// Population variance, as the mean of squares minus the square of the mean. The
			// squares sum to 16+4+16+16+25+25+49+81+81 = 313, giving about 34.78 − 29.64 = 5.14.
			double variance = (313.0 / 9) - (49.0 / 9) * (49.0 / 9);
			Assert.Equal(variance, stat.Variance, 10);
			// StddevN1 scales the variance by n/(n−1) = 9/8 before the root.
			Assert.Equal(Math.Sqrt(variance * 9 / 8), stat.StddevN1, 10);
			Assert.Equal((49.0 / 9).ToString("F1"), stat.GetAvg());
		}

		[Fact]
		public void L2PChannelNumberGivesSensorTypeAndUnit()
		{
			L2PDeviceConfigData config = new L2PDeviceConfigData(null);
			IL2PSensorChannel channel = new L2PSensorChannel { ChannelNr = 200 };
			// Channel 200 maps to relative humidity, and the unit text % gives Percent.
			Assert.True(config.SetSensorTypeAndUnit(ref channel, "%"));
			Assert.Equal(SensorTypeEnum.RelHumidity, channel.STypeInfo.STypeEnum);
			Assert.Equal(UnitTypeEnum.Percent, channel.STypeInfo.SensorUnit.UTypeEnum);
			// a channel the table does not know keeps the unit of the device's unit text
			channel = new L2PSensorChannel { ChannelNr = 300 };
			Assert.True(config.SetSensorTypeAndUnit(ref channel, "hPa"));
			// Channel 300 gives Unknown, yet the call succeeds and hPa still sets Hpa.
			Assert.Equal(SensorTypeEnum.Unknown, channel.STypeInfo.STypeEnum);
			Assert.Equal(UnitTypeEnum.Hpa, channel.STypeInfo.SensorUnit.UTypeEnum);
		}

		[Fact]
		public void UnitTextMappedUnderAnotherCulture()
		{
			CultureInfo old_culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// upper-casing by this culture makes "µ" a Greek capital and "i" a dotted "İ"
				Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
				L2PDeviceConfigData config = new L2PDeviceConfigData(null);
				IL2PSensorChannel channel = new L2PSensorChannel { ChannelNr = 7 };
				// Under this culture µm must still map to µM, and mil/h to Milh below.
				Assert.True(config.SetSensorTypeAndUnit(ref channel, "µm"));
				Assert.Equal(UnitTypeEnum.µM, channel.STypeInfo.SensorUnit.UTypeEnum);
				Assert.True(config.SetSensorTypeAndUnit(ref channel, "mil/h"));
				Assert.Equal(UnitTypeEnum.Milh, channel.STypeInfo.SensorUnit.UTypeEnum);
			}
			finally
			{
				// Restored in finally, so later tests on this thread keep their culture.
				Thread.CurrentThread.CurrentCulture = old_culture;
			}
		}
	}
}
