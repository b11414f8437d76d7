/*
 * Holds one device's channels and finds them by SG3 id, channel number, equality with another
 * channel, or logger number, value type and sensor type. Each lookup scans the list in its current
 * order and returns the first match, or null when nothing matches. DeviceList.GetChannelBySG3Id
 * calls GetSensorBySG3Id on each device's list to find which device owns a channel. Sort orders
 * channels by group and then number, which also decides which duplicate the lookups find first.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.LoggerDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// The channels of one device.
    /// </summary>
    [Serializable]
    public class SensorChannelList : List<ISensorChannel>, ISensorChannelList
    {
        /// <summary>
        /// The channel that ISensorChannel.Equals calls the same (kind of channel and number).
        /// </summary>
        public ISensorChannel GetSensorByDeviceSpecificAttributes(ISensorChannel sensor_info)
        {
            // A null argument returns null here instead of being passed to Equals.
            if (sensor_info == null)
                return null;
            return Find(channel => channel.Equals(sensor_info));
        }

        public ISensorChannel GetSensorBySG3Id(Guid sg3_sensor_id)
        {
            return Find(channel => channel.SG3SensorId == sg3_sensor_id);
        }

        public ISensorChannel GetSensorByChannelNr(ushort channel_nr)
        {
            // If two channels share a number, the one earlier in the list wins.
            return Find(channel => channel.ChannelNr == channel_nr);
        }

        public uint GetNumActiveChannels()
        {
            return (uint)FindAll(channel => channel.IsActive).Count;
        }

        /// <summary>
        /// The logger channel with this number, value type and logger sensor type (any sensor type
        /// when sensor_type is null).
        /// </summary>
        public ISensorChannel GetLoggerSensorChannel(ushort device_channel, ValueTypeEnum val_typ, ILoggerSensorTypeInfo sensor_type)
        {
            foreach (ISensorChannel channel in this)
            {
                ILoggerSensorChannel logger_channel = channel as ILoggerSensorChannel;
                // Non-logger channels and channels without a value type are skipped, so a missing
                // ValueType never throws.
                if (logger_channel == null || channel.ChannelNr != device_channel ||
                    channel.ValueType == null || channel.ValueType.ValTypeEnum != val_typ)
                    continue;
                // With a null sensor_type, the first logger channel matching number and value type
                // is returned, whatever its logger sensor type.
                if (sensor_type == null ||
                    (logger_channel.LoggerSTypeInfo != null && logger_channel.LoggerSTypeInfo.LoggerSTypeEnum == sensor_type.LoggerSTypeEnum))
                    return channel;
            }
            return null;
        }

        public bool GetStoredConfigChanged()
        {
            // A channel without group config data counts as unchanged.
            return Exists(channel => channel.ChannelGroupConfigData != null && channel.ChannelGroupConfigData.GetStoredConfigChanged());
        }

        public bool GetChannelGroupIsActive(uint channel_group_id)
        {
            return Exists(channel => channel.ChannelGroupId == channel_group_id && channel.IsActive);
        }

        /// <summary>
        /// The group's channel with the lowest number.
        /// </summary>
        public ISensorChannel GetFirstSensorOfChannelGroup(uint channel_group_id)
        {
            ISensorChannel first = null;
            foreach (ISensorChannel channel in this)
            {
                // The strict less-than keeps the earlier channel when two have the same number; a
                // group with no channels gives null.
                if (channel.ChannelGroupId == channel_group_id && (first == null || channel.ChannelNr < first.ChannelNr))
                    first = channel;
            }
            return first;
        }

        /// <summary>
        /// By channel group, then channel number.
        /// </summary>
        public new void Sort()
        {
            // Because this hides List.Sort with new, a call made through a plain
            // List<ISensorChannel> reference still runs the base sort.
            Sort(SensorChannel.CompareByChannelGroupAndNr);
        }
    }
}
