using System;
using System.IO;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation
{
	/// <summary>
	/// A firmware image to send to a device. The file holds the image only; project number, variety,
	/// version and build time come from its entry in the firmware update list. The CRC is the CRC-16
	/// the devices check (0x8408, seed 0) over the whole image. Serializable, so the service can take
	/// it over IPC without the GUI's assembly.
	/// </summary>
	[Serializable]
	public class FirmwareUpdateFile : IFirmwareUpdateFile
	{
		public FirmwareUpdateFile(uint project_nr, uint device_variety, byte software_version, DateTime software_build_time)
		{
			ProjectNr = project_nr;
			DeviceVariety = device_variety;
			SoftwareVersion = software_version;
			SoftwareBuildTime = software_build_time;
			FirmwareData = new byte[0];
		}

		public uint ProjectNr { get; private set; }
		public uint DeviceVariety { get; private set; }
		public byte SoftwareVersion { get; private set; }
		public DateTime SoftwareBuildTime { get; set; }
		public DateTimeOffset SoftwareBuildDateTimeOffset { get { return new DateTimeOffset(SoftwareBuildTime); } }
		public uint SoftwareBuildTimestamp { get { return new DateTimeCalculator().DateTime2UTC32(SoftwareBuildTime); } }
		public uint StartAddr { get { return 0; } }
		public byte[] FirmwareData { get; private set; }
		public uint FirmwareSize { get { return (uint)FirmwareData.Length; } }
		public ushort FirmwareCRC { get; private set; }

		public bool ParseFirmwareFileAnyDevice(string file_name, out string error_message)
		{
			error_message = "";
			try
			{
				FirmwareData = File.ReadAllBytes(file_name);
			}
			catch (Exception ex)
			{
				error_message = ex.Message;
				return false;
			}
			if (FirmwareData.Length == 0)
			{
				error_message = TransLator.TransLate("MSG_FIRMWARE_FILE_EMPTY", "<the firmware file is empty>");
				return false;
			}
			FirmwareCRC = BinaryFrame.Crc16(FirmwareData, 0, FirmwareData.Length);
			return true;
		}

		/// <summary>
		/// Also refuses the file when its list entry is for another project or variety than the
		/// device.
		/// </summary>
		public bool ParseFirmwareFile(string file_name, IDevice device, out string error_message)
		{
			if (device.ConfigData.ProjectNumber != ProjectNr || device.ConfigData.DeviceVariety != DeviceVariety)
			{
				error_message = TransLator.TransLate("MSG_FIRMWARE_WRONG_DEVICE", "<the firmware is not for this device>");
				return false;
			}
			return ParseFirmwareFileAnyDevice(file_name, out error_message);
		}
	}
}
