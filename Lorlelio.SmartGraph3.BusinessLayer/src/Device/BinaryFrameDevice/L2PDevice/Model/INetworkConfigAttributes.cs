using System.Net;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model
{
    /// <summary>
    /// A plain settings holder; with DHCPActive set, the static addresses may not apply.
    /// </summary>
    public interface INetworkConfigAttributes
    {
        /// <summary>
        /// UseConnectAddress chooses ConnectAddress over the IP fields for connecting.
        /// </summary>
        string ConnectAddress { get; set; }
        bool UseConnectAddress { get; set; }
        IPAddress IpAddress { get; set; }
        IPAddress SubnetMask { get; set; }
        IPAddress DefaultGateway { get; set; }
        bool DHCPActive { get; set; }
        IPAddress PrimaryDNS { get; set; }
        IPAddress SecondaryDNS { get; set; }
        ushort DeviceUDPPort { get; set; }
        ushort PCUDPPort { get; set; }
        ushort DeviceTCPPort { get; set; }
        /// <summary>
        /// A copy that shares nothing with this one, so editing one leaves the other as it was.
        /// </summary>
        INetworkConfigAttributes DeepClone();
    }
}
