using System;
using System.IO;
using System.Reflection;
using Lorlelio.Tools.IniFile;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// A device's binary configuration saved to a .cfg file (INI format): project number, variety
    /// and software version of the device it came from, and the configuration bytes in hex. Loading
    /// it into a device is allowed only when the three match (CommandLoadDeviceConfigFromFile).
    /// </summary>
    [Serializable]
    public class BinaryDeviceConfigFile : IBinaryDeviceConfigFile
    {
        private const string INI_SECTION = "DeviceConfig";

        public BinaryDeviceConfigFile()
        {
            FileName = "";
            ConfigData = new byte[0];
        }

        public string FileName { get; set; }
        public byte[] ConfigData { get; set; }
        public uint ProjectNr { get; set; }
        public uint DeviceVariety { get; set; }
        public byte SoftwareVersion { get; set; }

        /// <summary>
        /// An existing file is replaced.
        /// </summary>
        public bool WriteToDisk(string filename)
        {
            try
            {
                if (File.Exists(filename))
                    File.Delete(filename);
                IniFile ini = new IniFile(filename);
                bool ok = ini.IniWriteUInt32(INI_SECTION, "ProjectNr", ProjectNr);
                ok &= ini.IniWriteUInt32(INI_SECTION, "DeviceVariety", DeviceVariety);
                ok &= ini.IniWriteByte(INI_SECTION, "SoftwareVersion", SoftwareVersion);
                ok &= ini.IniWriteByteArray(INI_SECTION, "ConfigData", ConfigData ?? new byte[0]);
                return ok;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception writing {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, filename, ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// False when the file or its configuration bytes are missing; attributes missing from the
        /// file keep the values set before.
        /// </summary>
        public bool ReadFromDisk(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                {
                    ErrorLog.WriteLog("{0}.{1}(): file {2} not found", MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name, filename);
                    return false;
                }
                IniFile ini = new IniFile(filename);
                byte[] data = ini.IniReadByteArray(INI_SECTION, "ConfigData");
                if (data == null)
                {
                    ErrorLog.WriteLog("{0}.{1}(): no configuration data in {2}", MethodBase.GetCurrentMethod().DeclaringType,
                        MethodBase.GetCurrentMethod().Name, filename);
                    return false;
                }
                ConfigData = data;
                ProjectNr = ini.IniReadUInt32(INI_SECTION, "ProjectNr", ProjectNr);
                DeviceVariety = ini.IniReadUInt32(INI_SECTION, "DeviceVariety", DeviceVariety);
                SoftwareVersion = ini.IniReadByte(INI_SECTION, "SoftwareVersion", SoftwareVersion);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("{0}.{1}(): exception reading {2} - {3}", MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, filename, ex.ToString());
                return false;
            }
        }
    }
}
