using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
    [Serializable]
    internal static partial class L2PChannelMetaData
    {
        /// <summary>
        /// Static constructor runs once before first access, so the dictionary exists before
        /// LoadList fills it.
        /// </summary>
        static L2PChannelMetaData()
        {
            m_dict = new Dictionary<ushort, ISensorChannelMetaDataEntry>();
            // Must follow the dictionary creation; LoadList fills it.
            LoadList();
        }

        /// <summary>
        /// Fills the table with the L2P channels the program knows: channel 100 measures the
        /// temperature in °C and channel 200 the relative humidity in %, as the LoggerNG demo device
        /// and the L2P devices report them. Neither offers a user offset.
        /// </summary>
        private static void LoadList()
        {
            m_dict[100] = new MetaDataEntry(SensorTypeEnum.Temperature, UnitTypeEnum.DegC, false, 0, 0);
            m_dict[200] = new MetaDataEntry(SensorTypeEnum.RelHumidity, UnitTypeEnum.Percent, false, 0, 0);
        }

        /// <summary>
        /// One row of the table: sensor type, unit and the user-offset range of a channel.
        /// </summary>
        [Serializable]
        private class MetaDataEntry : ISensorChannelMetaDataEntry
        {
            public MetaDataEntry(SensorTypeEnum s_type, UnitTypeEnum u_type, bool offset_enabled, double offset_min, double offset_max)
            {
                STypeEnum = s_type;
                UTypeEnum = u_type;
                UserOffsetEnabled = offset_enabled;
                UserOffsetMin = offset_min;
                UserOffsetMax = offset_max;
            }

            public SensorTypeEnum STypeEnum { get; private set; }
            public UnitTypeEnum UTypeEnum { get; private set; }
            public bool UserOffsetEnabled { get; private set; }
            public double UserOffsetMin { get; private set; }
            public double UserOffsetMax { get; private set; }
        }
    }
}
