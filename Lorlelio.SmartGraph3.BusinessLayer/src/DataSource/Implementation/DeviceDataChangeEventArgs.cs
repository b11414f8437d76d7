/*
 * Two serializable classes carry one device data change. InvokeDeviceDataChangeArgs holds the
 * values, which are set once in its constructor, and DeviceDataChangeEventArgs wraps one such
 * object and reads every property through it. Both therefore share the same client and the same
 * channel list. ToString renders the whole change as one line of text.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.DataSource.Implementation
{
    /// <summary>
    /// What the data store hands to its notification thread: the change to report.
    /// </summary>
    [Serializable]
    public class InvokeDeviceDataChangeArgs
    {
        public InvokeDeviceDataChangeArgs(ISG3GuiClient client, Guid device_id, DeviceEventTypeEnum event_type,
            List<ushort> device_channels, DateTimeOffset first_value_time, DateTimeOffset last_value_time, string data_name)
        {
            Client = client;
            DeviceId = device_id;
            EventType = event_type;
            // The list reference is stored as given, not copied, so later changes to the caller's
            // list show through this object and every DeviceDataChangeEventArgs that wraps it.
            DeviceChannels = device_channels;
            FirstValueTime = first_value_time;
            LastValueTime = last_value_time;
            DataName = data_name;
        }

        public ISG3GuiClient Client { get; private set; }
        public Guid DeviceId { get; private set; }
        public DeviceEventTypeEnum EventType { get; private set; }
        public List<ushort> DeviceChannels { get; private set; }
        public DateTimeOffset FirstValueTime { get; private set; }
        public DateTimeOffset LastValueTime { get; private set; }
        public string DataName { get; private set; }
    }

    /// <summary>
    /// The data change event as listeners (and remoting clients) get it.
    /// </summary>
    [Serializable]
    public class DeviceDataChangeEventArgs : IDeviceDataChangeEventArgs
    {
        /// <summary>
        /// Every property dereferences this field, so a wrapper built with null throws
        /// NullReferenceException on its first property read, not in the constructor.
        /// </summary>
        private readonly InvokeDeviceDataChangeArgs m_args;

        public DeviceDataChangeEventArgs(InvokeDeviceDataChangeArgs args)
        {
            m_args = args;
        }

        public Guid DeviceId { get { return m_args.DeviceId; } }
        public DeviceEventTypeEnum EventType { get { return m_args.EventType; } }
        public List<ushort> DeviceChannels { get { return m_args.DeviceChannels; } }
        public DateTimeOffset FirstValueTime { get { return m_args.FirstValueTime; } }
        public DateTimeOffset LastValueTime { get { return m_args.LastValueTime; } }
        public string DataName { get { return m_args.DataName; } }
        public ISG3GuiClient Client { get { return m_args.Client; } }

        public override string ToString()
        {
            // A null channel list prints as empty brackets; channels 1 and 3 print as "[1,3]".
            return string.Format("{0} device {1} channels [{2}] {3} - {4} {5}", EventType, DeviceId,
                DeviceChannels == null ? "" : string.Join(",", DeviceChannels), FirstValueTime, LastValueTime, DataName);
        }
    }
}
