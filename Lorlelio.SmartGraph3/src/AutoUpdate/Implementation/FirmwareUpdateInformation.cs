/*
 * Describes firmware images on offer and matches them to connected devices. Each
 * FirmwareUpdateInformation holds its fields as strings and converts them on demand, returning 0
 * or DateTime.MinValue instead of throwing when a field is empty or unparsable.
 * FirmwareUpdateInformationList checks a device's family and whether it can update firmware, then
 * takes the project number and variety from its IL2PDeviceConfigData. It returns the first entry
 * whose parsed type, project number and variety all match, or null if none does.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Services.Model;
using System.Xml.Serialization;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;


namespace Lorlelio.SmartGraph3.AutoUpdate.Implementation
{
    [Serializable]
    public class FirmwareUpdateInformation
    {
        public string DeviceType { get; set; }

        public string ProjectNumber { get; set; }

        public string DeviceVariety { get; set; }

        public string SoftwareVersion { get; set; }

        public string SoftwareBuildTime { get; set; }

        public string FileUrl { get; set; }


        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range text (e.g. "70000" exceeds
        /// ushort). Such entries therefore cannot match the fixed type 20 that the device lookup
        /// asks for.
        /// </summary>
        public ushort GetDeviceType()
        {
            if (String.IsNullOrEmpty(DeviceType))
                return 0;

            try { return UInt16.Parse(DeviceType); }
            catch (Exception) { return 0; }
        }

        /// <summary>
        /// Same rules as GetDeviceType: any text that is not a ushort gives 0, which then only
        /// matches a device whose project number is 0.
        /// </summary>
        public ushort GetProjectNumber()
        {
            if (string.IsNullOrEmpty(ProjectNumber))
                return 0;

            try { return UInt16.Parse(ProjectNumber); }
            catch (Exception) { return 0; }
        }

        /// <summary>
        /// Accepts 0 to 255 only; "256", "-1" or an empty field all give 0.
        /// </summary>
        public byte GetDeviceVariety()
        {
            if (string.IsNullOrEmpty(DeviceVariety))
                return 0;

            try { return byte.Parse(DeviceVariety); }
            catch (Exception) { return 0; }
        }

        /// <summary>
        /// Packs "major.minor" into one byte with the major in the high nibble: "1.2" gives (1
        /// &lt;&lt; 4) + 2 = 18, i.e. 0x12, for parts in 0 to 15. Text without a dot is parsed as a
        /// plain byte. A dot at position 0 takes that path too, where parsing fails and 0 is
        /// returned. "1.2.3" fails on the minor part "2.3" and also gives 0.
        /// </summary>
        public byte GetSoftwareVersion()
        {
            if (String.IsNullOrEmpty(SoftwareVersion))
                return 0;

            try
            {
                int dot_idx = 0;
                if ((dot_idx = SoftwareVersion.IndexOf('.')) > 0)
                {
                    string major = SoftwareVersion.Substring(0, dot_idx);
                    string minor = SoftwareVersion.Substring(dot_idx + 1, SoftwareVersion.Length - (dot_idx + 1));
                    byte major_value = byte.Parse(major);
                    byte minor_value = byte.Parse(minor);
                    return (byte)((major_value << 4) + minor_value);
                }
                return byte.Parse(SoftwareVersion);
            }
            catch (Exception) { return 0; }
        }

        /// <summary>
        /// DateTime.Parse uses the current culture, so how the build time text is read depends on
        /// the machine's regional settings; empty or unparsable text gives DateTime.MinValue.
        /// </summary>
        public DateTime GetSoftwareBuildTime()
        {
            if (string.IsNullOrEmpty(SoftwareBuildTime))
                return DateTime.MinValue;

            try { return DateTime.Parse(SoftwareBuildTime); }
            catch (Exception) { return DateTime.MinValue; }
        }
    }

    [Serializable]
    public class FirmwareUpdateInformationList : List<FirmwareUpdateInformation>
    {
        /// <summary>
        /// Both device families follow the same path: the device must allow firmware updates and
        /// its ConfigData must be IL2PDeviceConfigData, otherwise the result is null. The device
        /// type passed on is the fixed value 20 and is not read from the device.
        /// </summary>
        public FirmwareUpdateInformation GetFirmwareInfoForDevice(IDevice device)
        {
            if (device.IsLoggerNGDeviceFamily && device.CanUpdateFirmware)
            {
                IL2PDeviceConfigData l2p_config_data = device.ConfigData as IL2PDeviceConfigData;
                if (l2p_config_data != null)
                    return GetFirmwareInfoForDevice(
                            20,
                            l2p_config_data.ProjectNumber,
                            (byte)l2p_config_data.DeviceVariety);
            }

            if (device.IsHandheldNGDeviceFamily && device.CanUpdateFirmware)
            {
                IL2PDeviceConfigData l2p_config_data = device.ConfigData as
                                                                IL2PDeviceConfigData;
                if (l2p_config_data != null)
                    return GetFirmwareInfoForDevice(
                            20,
                            l2p_config_data.ProjectNumber,
                            (byte)l2p_config_data.DeviceVariety);
            }

            return null;
        }

        /// <summary>
        /// Linear scan in list order, parsing each entry's strings on every comparison; when
        /// several entries match, the first one wins.
        /// </summary>
        private FirmwareUpdateInformation GetFirmwareInfoForDevice(ushort device_type, ushort project_number, byte device_variety)
        {
            foreach (FirmwareUpdateInformation item in this)
            {
                if (    (item.GetDeviceType() == device_type)
                     && (item.GetProjectNumber() == project_number)
                     && (item.GetDeviceVariety() == device_variety))
                    return item;
            }

            return null;
        }
    }
}
