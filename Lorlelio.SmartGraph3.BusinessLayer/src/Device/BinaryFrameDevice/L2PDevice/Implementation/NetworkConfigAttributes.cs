using System;
using System.Net;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Implementation
{
	/// <summary>
	/// Network settings of a network device (what GetIPConfig reports and SetIPConfig sends).
	/// Serializable, so that it crosses remoting and can be deep-cloned.
	/// </summary>
	[Serializable]
	public class NetworkConfigAttributes : INetworkConfigAttributes
	{
		public string ConnectAddress { get; set; }
		public bool UseConnectAddress { get; set; }
		public IPAddress IpAddress { get; set; }
		public IPAddress SubnetMask { get; set; }
		public IPAddress DefaultGateway { get; set; }
		public bool DHCPActive { get; set; }
		public IPAddress PrimaryDNS { get; set; }
		public IPAddress SecondaryDNS { get; set; }
		public ushort DeviceUDPPort { get; set; }
		public ushort PCUDPPort { get; set; }
		public ushort DeviceTCPPort { get; set; }

		public NetworkConfigAttributes()
		{
			ConnectAddress = "";
			// 0.0.0.0 as own objects: the shared IPAddress.Any cannot be serialized (remoting)
			IpAddress = new IPAddress(0); SubnetMask = new IPAddress(0); DefaultGateway = new IPAddress(0);
			PrimaryDNS = new IPAddress(0); SecondaryDNS = new IPAddress(0);
		}

		public NetworkConfigAttributes Clone()
		{
			return (NetworkConfigAttributes)MemberwiseClone();
		}

		/// <summary>
		/// A copy that shares no address object with this one (INetworkConfigAttributes).
		/// </summary>
		public INetworkConfigAttributes DeepClone()
		{
			NetworkConfigAttributes copy = Clone();
			copy.IpAddress = CopyOf(IpAddress);
			copy.SubnetMask = CopyOf(SubnetMask);
			copy.DefaultGateway = CopyOf(DefaultGateway);
			copy.PrimaryDNS = CopyOf(PrimaryDNS);
			copy.SecondaryDNS = CopyOf(SecondaryDNS);
			return copy;
		}

		private static IPAddress CopyOf(IPAddress address)
		{
			return address == null ? null : new IPAddress(address.GetAddressBytes());
		}

		/// <summary>True when both hold the same settings.</summary>
		public bool SameAs(INetworkConfigAttributes o)
		{
			return o != null && ConnectAddress == o.ConnectAddress && UseConnectAddress == o.UseConnectAddress && Equals(IpAddress, o.IpAddress) &&
				   Equals(SubnetMask, o.SubnetMask) && Equals(DefaultGateway, o.DefaultGateway) && DHCPActive == o.DHCPActive &&
				   Equals(PrimaryDNS, o.PrimaryDNS) && Equals(SecondaryDNS, o.SecondaryDNS) && DeviceUDPPort == o.DeviceUDPPort &&
				   PCUDPPort == o.PCUDPPort && DeviceTCPPort == o.DeviceTCPPort;
		}
	}
}
