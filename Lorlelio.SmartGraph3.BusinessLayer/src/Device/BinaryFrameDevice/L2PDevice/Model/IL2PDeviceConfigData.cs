/*
 * Extends the general device config with L2P-specific data. External-sensor, network, button,
 * speaker and license settings each come as a current and an edited copy with a Changed flag, and
 * the flat network properties repeat the INetworkConfigAttributes fields read-only.
 */
using System.Net;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model
{
    public interface IL2PDeviceConfigData : IDeviceConfigData
    {
        IExtSensorConfigAttributes CurrentExtSensorConfig { get; set; }
        IExtSensorConfigAttributes EditedExtSensorConfig { get; set; }
        /// <summary>
        /// Sensor changes are reported separately for calculated channels and for port configs.
        /// </summary>
        bool ExtSensorConfigCalcChannelsChanged { get; }
        bool ExtSensorConfigPortConfigChanged { get; }
        string InternalDeviceName { get; set; }
        uint EEWriteBlockSize { get; set; }
        ushort NGDeviceVersion { get; set; }
        ulong MacAddr { get; set; }
        ushort UsbVID { get; set; }
        ushort UsbPID { get; set; }
        uint StoreCapacity { get; set; }
        bool HasExternalSensors { get; }
        /// <summary>
        /// Stored as a byte, so at most 255.
        /// </summary>
        byte MaxActiveChannels { get; set; }

        INetworkConfigAttributes CurrentNetworkConfig { get; set; }
        INetworkConfigAttributes EditedNetworkConfig { get; set; }
        string ConnectAddress { get; }
        bool UseConnectAddress { get; }
        bool ConnectAddressChanged { get; }
        IPAddress IpAddress { get; }
        IPAddress SubnetMask { get; }
        IPAddress DefaultGateway { get; }
        bool DHCPActive { get; }
        IPAddress PrimaryDNS { get; }
        IPAddress SecondaryDNS { get; }
        /// <summary>
        /// Three separate ports, each a ushort from 0 to 65535: device UDP, PC UDP and device TCP.
        /// </summary>
        ushort DeviceUDPPort { get; }
        ushort PCUDPPort { get; }
        ushort DeviceTCPPort { get; }
        bool IpConfigChanged { get; }

        bool DeviceButtonDisabled { get; set; }
        bool EditedDeviceButtonDisabled { get; set; }
        bool DeviceButtonDisabledChanged { get; }

        bool SpeakerDisabled { get; set; }
        bool EditedSpeakerDisabled { get; set; }
        bool SpeakerDisabledChanged { get; }

        /// <summary>
        /// Raw byte arrays with a separate edited copy and Changed flag.
        /// </summary>
        byte[] LicenseKey { get; set; }
        byte[] EditedLicenseKey { get; set; }
        bool LicenseKeyChanged { get; }

        /// <summary>
        /// The ref parameter lets the callee put a different channel object into the caller's
        /// variable, not just change the existing one.
        /// </summary>
        bool SetSensorTypeAndUnit(ref IL2PSensorChannel sensor_channel, string unit_name);
    }
}
