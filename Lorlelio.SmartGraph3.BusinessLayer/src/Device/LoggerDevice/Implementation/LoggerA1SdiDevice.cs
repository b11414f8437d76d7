/*
 * Defines a logger device type that keeps the behaviour of Logger_2CDevice and changes only its
 * constructor settings and its identity. The constructor fixes the block lengths and allows two
 * active channels. It turns off config writing, clock setting, value storing, reset and
 * act-channel support, and sets the local altitude range from -100 to 2000. The overrides report
 * the device type enum, a translated description and the directory name.
 */
using System;
using System.Xml.Serialization;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Implementation
{
    [Serializable]
    public class LoggerA1SdiDevice : Logger_2CDevice
    {
        public const string DIR_NAME = "A1_SDI";

        public LoggerA1SdiDevice(IDeviceSettings device_settings)
            : base(device_settings)
        {
            m_tfer_blocklen = 128;
            m_data_blocklen = 128;
            m_valid_ee_data_len = 94;  // 64 (ProfI) + 30 (Operational Data)

            CanWriteConfig = false;
            MaxActiveChannels = 2;
            CanSetClock = false;
            CanStoreValues = false;
            CanReset = false;
            m_logger_type = 50;
            LocalAltitudeMax = 2000;
            LocalAltitudeMin = -100;
            ActChannelSupported = false;
            // This must follow the assignment of CanStoreValues, so the poll parameters are built
            // from false rather than from whatever the base constructor left.
            ConfigData.InitPollParams(CanStoreValues);
        }

        public override DeviceTypeEnum DeviceType
        {
            get
            {
                return DeviceTypeEnum.LoggerA1SdiDevice;
            }
        }

        public override string TypeDescription()
        {
            return TransLator.TransLate("DEVICE_TYPE_A1_SDI", "<A1-SDI>");
        }

        /// <summary>
        /// Returns the DIR_NAME constant, so code that reads the constant and code that calls this
        /// method get the same folder name.
        /// </summary>
        public override string DirectoryName()
        {
            return DIR_NAME;
        }
    }
}
