namespace SmartGraph3.Tests.Models
{
	using System;
	using System.IO;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Text;
	using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
	using Xunit;

	public class FirmwareUpdateFileTests
	{
		/// <summary>
		/// The parsed image carries the devices' CRC-16 (0x8408, seed 0: "123456789" gives 0x2189)
		/// and crosses remoting by value from the business layer's own assembly.
		/// </summary>
		[Fact]
		public void ParsedFileKeepsCrcAcrossSerialization()
		{
			string file_name = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(file_name, Encoding.ASCII.GetBytes("123456789"));
				FirmwareUpdateFile file = new FirmwareUpdateFile(17, 2, 0x23, new DateTime(2024, 3, 5, 12, 0, 0));
				string error_message;
				Assert.True(file.ParseFirmwareFileAnyDevice(file_name, out error_message));

				BinaryFormatter formatter = new BinaryFormatter();
				MemoryStream stream = new MemoryStream();
				formatter.Serialize(stream, file);
				stream.Position = 0;
				FirmwareUpdateFile copy = (FirmwareUpdateFile)formatter.Deserialize(stream);

				Assert.Equal(typeof(CheckSumCalculator).Assembly, copy.GetType().Assembly);
				Assert.Equal((ushort)0x2189, copy.FirmwareCRC);
				Assert.Equal(9u, copy.FirmwareSize);
				Assert.Equal(17u, copy.ProjectNr);
				Assert.Equal(new DateTime(2024, 3, 5, 12, 0, 0), copy.SoftwareBuildTime);

				File.WriteAllBytes(file_name, new byte[0]);
				Assert.False(file.ParseFirmwareFileAnyDevice(file_name, out error_message));
			}
			finally
			{
				File.Delete(file_name);
			}
		}
	}
}
