using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
    [Serializable]
    internal static partial class L2PChannelMetaData
    {
        private static readonly Dictionary<ushort, ISensorChannelMetaDataEntry> m_dict;

        /// <summary>
        /// Static constructor runs once before first access, so the dictionary exists before
        /// LoadList fills it.
        /// </summary>
        static L2PChannelMetaData()
        {
            m_dict = new Dictionary<ushort, ISensorChannelMetaDataEntry>();
            // Must follow the dictionary creation; LoadList is in another part of this class.
            LoadList();
        }
    }
}
