using System;
using System.Globalization;
using Lorlelio.Tools.Translator;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation
{
    /// <summary>
    /// The state of a device at one moment, as the device manager reports it.
    /// </summary>
    [Serializable]
    public class DeviceStatus : IDeviceStatus
    {
        public DeviceStatus()
        {
            StatusEnum = DeviceStatusEnum.StatusUnknown;
            StatusDateTime = DateTime.Now;
            NextAutopollTime = DateTime.MinValue;
        }

        public ulong DeviceSpecificId { get; set; }
        public DateTime StatusDateTime { get; set; }
        public DateTime NextAutopollTime { get; set; }
        public DeviceStatusEnum StatusEnum { get; set; }
        public double PercentComplete { get; set; }

        /// <summary>
        /// The translated state ("DEVICE_STATUS_" + name, e.g. StatusReadingData gives "&lt;reading
        /// data&gt;"), with the progress while an action runs and the next poll time while one is set.
        /// </summary>
        public override string ToString()
        {
            string name = StatusEnum.ToString();
            string words = EnumText.Words(name.StartsWith("Status") ? name.Substring(6) : name);
            string text = TransLator.TransLate("DEVICE_STATUS_" + name.ToUpperInvariant(), "<" + words + ">");
            if (PercentComplete > 0)
                text += string.Format(CultureInfo.CurrentCulture, " {0:F0} %", PercentComplete);
            if (NextAutopollTime > DateTime.MinValue &&
                (StatusEnum == DeviceStatusEnum.StatusIdle || StatusEnum == DeviceStatusEnum.StatusAutoPollNext))
                text += " " + TransLator.TransLate("DEVICE_STATUS_NEXT_POLL", "<next poll>") + " " + NextAutopollTime.ToString("G");
            return text;
        }
    }

    /// <summary>
    /// A status change of one device (or of two, for actions that handle two devices at once).
    /// </summary>
    [Serializable]
    public class DeviceStatusEventArgs : IDeviceStatusEventArgs
    {
        public DeviceStatusEventArgs(ISG3GuiClient client, Guid device_id, Guid device_id2, IDeviceStatus status, bool auto_poll_active)
        {
            Client = client;
            DeviceId = device_id;
            DeviceId2 = device_id2;
            Status = status;
            // only an idle device can be waiting for its next automatic poll
            AutoPollActive = auto_poll_active && status != null && status.StatusEnum == DeviceStatusEnum.StatusIdle;
        }

        public ISG3GuiClient Client { get; private set; }
        public Guid DeviceId { get; private set; }
        public Guid DeviceId2 { get; private set; }
        public IDeviceStatus Status { get; private set; }
        public bool AutoPollActive { get; private set; }

        public override string ToString()
        {
            return string.Format("device {0}{1}: {2}{3}", DeviceId, DeviceId2 == Guid.Empty ? "" : " / " + DeviceId2,
                Status, AutoPollActive ? " (auto poll)" : "");
        }
    }
}
