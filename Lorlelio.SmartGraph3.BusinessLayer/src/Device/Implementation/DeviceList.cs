using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// The devices of the data store, with lookups by SG3 id, by device-specific id and by channel.
    /// </summary>
    [Serializable]
    public class DeviceList : List<IDevice>, IDeviceList
    {
        /// <summary>
        /// The same device is the same type with the same device-specific id (serial number, MAC).
        /// </summary>
        public IDevice GetDeviceByDeviceSpecificAttributes(IDevice src_dev)
        {
            if (src_dev == null || src_dev.ConfigData == null)
                return null;
            foreach (IDevice dev in this)
            {
                if (dev.DeviceType == src_dev.DeviceType && dev.ConfigData != null &&
                    dev.ConfigData.DeviceSpecificId == src_dev.ConfigData.DeviceSpecificId)
                    return dev;
            }
            return null;
        }

        /// <summary>
        /// dev_type matches the device's class and the classes derived from it; null matches any.
        /// </summary>
        public IDevice GetDeviceByDeviceSpecificId(ulong device_id, Type dev_type)
        {
            foreach (IDevice dev in this)
            {
                if (dev.ConfigData != null && dev.ConfigData.DeviceSpecificId == device_id &&
                    (dev_type == null || dev_type.IsInstanceOfType(dev)))
                    return dev;
            }
            return null;
        }

        public IDevice GetDeviceByDeviceSpecificId(ulong device_id, DeviceTypeEnum dev_type)
        {
            foreach (IDevice dev in this)
            {
                if (dev.DeviceType == dev_type && dev.ConfigData != null && dev.ConfigData.DeviceSpecificId == device_id)
                    return dev;
            }
            return null;
        }

        public IDevice GetDeviceBySG3Id(Guid device_id)
        {
            foreach (IDevice dev in this)
            {
                if (dev.SG3DeviceId == device_id)
                    return dev;
            }
            return null;
        }

        /// <summary>
        /// device is set to the channel's device, or to null when no device has the channel.
        /// </summary>
        public ISensorChannel GetChannelBySG3Id(Guid channel_id, ref IDevice device)
        {
            foreach (IDevice dev in this)
            {
                if (dev.SensorList == null)
                    continue;
                ISensorChannel channel = dev.SensorList.GetSensorBySG3Id(channel_id);
                if (channel != null)
                {
                    device = dev;
                    return channel;
                }
            }
            device = null;
            return null;
        }

        public ISensorChannel GetChannelBySG3Id(Guid channel_id)
        {
            IDevice device = null;
            return GetChannelBySG3Id(channel_id, ref device);
        }

        public IDevice GetDeviceForSensor(Guid sensor_id)
        {
            IDevice device = null;
            GetChannelBySG3Id(sensor_id, ref device);
            return device;
        }

        /// <summary>
        /// One more than the highest SG3 number in the list, 1 for an empty list.
        /// </summary>
        public ulong GetNextDeviceNr()
        {
            ulong max_nr = 0;
            foreach (IDevice dev in this)
            {
                if (dev.SG3DeviceNr > max_nr)
                    max_nr = dev.SG3DeviceNr;
            }
            return max_nr + 1;
        }

        /// <summary>
        /// Removes every entry with compare_dev's SG3 id (and compare_dev itself).
        /// </summary>
        public void RemoveDevice(IDevice compare_dev)
        {
            if (compare_dev == null)
                return;
            RemoveAll(dev => ReferenceEquals(dev, compare_dev) || dev.SG3DeviceId == compare_dev.SG3DeviceId);
        }

        public void AddDevice(IDevice connected_device)
        {
            Add(connected_device);
        }

        /// <summary>
        /// Sorts with CompareDeviceBySG3Nr.
        /// </summary>
        public new void Sort()
        {
            Sort(CompareDeviceBySG3Nr);
        }

        /// <summary>
        /// Numbered devices first, by SG3 number (then type); devices without number (0) last.
        /// </summary>
        public int CompareDeviceBySG3Nr(IDevice a, IDevice b)
        {
            if (ReferenceEquals(a, b))
                return 0;
            if (a == null)
                return 1;
            if (b == null)
                return -1;
            if ((a.SG3DeviceNr == 0) != (b.SG3DeviceNr == 0))
                return a.SG3DeviceNr == 0 ? 1 : -1;
            int result = a.SG3DeviceNr.CompareTo(b.SG3DeviceNr);
            return result != 0 ? result : a.DeviceType.CompareTo(b.DeviceType);
        }
    }
}
