/*
 * Parses a firmware file, either for any device or checked against a given device, with failure
 * reported as false plus an error message. The properties expose header fields, the payload bytes,
 * its size and a 16-bit CRC.
 */
using System;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Common.Model
{
    public interface IFirmwareUpdateFile
    {
        bool ParseFirmwareFileAnyDevice(string file_name, out string error_message);
        bool ParseFirmwareFile(string file_name, IDevice device, out string error_message);
        uint ProjectNr { get; }
        uint DeviceVariety { get; }
        byte SoftwareVersion { get; }
        DateTimeOffset SoftwareBuildDateTimeOffset { get; }
        DateTime SoftwareBuildTime { get; set; }
        uint SoftwareBuildTimestamp { get; }
        uint StartAddr { get; }
        byte[] FirmwareData { get; }
        uint FirmwareSize { get; }
        ushort FirmwareCRC { get; }
    }
}
