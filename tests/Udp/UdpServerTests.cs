namespace SmartGraph3.Tests.Udp
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using Lorlelio.SmartGraph3.BackgroundServices.UDPServer.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
	using SmartGraph3.Tests.Devices;
	using SmartGraph3.Tests.Engine;
	using Xunit;

	/// <summary>
	/// The engine's UDP server (its data store and protocol manager as the engine joins them) in an
	/// AppDomain of its own, so that stopping it the engine's way (AppCntl.ShutDown) ends only its
	/// thread. Answers are strings: "MAC ip mask udp=.. pc=.. tcp=.. new=..".
	/// </summary>
	public sealed class UdpServerHost : MarshalByRefObject
	{
		private EngineParts m_parts;
		private UDPServerThread m_server;
		private readonly List<string> m_changes = new List<string>();
		private readonly List<string> m_protocol = new List<string>();

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Start()
		{
			m_parts = new EngineParts();
			m_parts.ProtocolManager.ProtocolEventAdded += (s, e) => { lock (m_protocol) m_protocol.Add(e.EventType.EventType + " " + e.AdditionalObjectInfo); };
			m_server = new UDPServerThread(m_parts.DataSource, m_parts.ProtocolManager, m_parts.BackgroundSettings.DeviceSettings);
			m_server.UDPDeviceListChanged += (s, e) => { string list = string.Join("|", Devices()); lock (m_changes) m_changes.Add(list); };
			m_server.StartUDPServerThread();
		}

		public bool Running
		{
			get { return m_server.ThreadStarted; }
		}

		public string[] Devices()
		{
			return m_server.GetUDPDeviceList(null).Select(d => string.Format("{0:X12} {1} {2} udp={3} pc={4} tcp={5} new={6}", d.MacAddr,
				d.CurrentNetworkConfig.IpAddress, d.CurrentNetworkConfig.SubnetMask, d.CurrentNetworkConfig.DeviceUDPPort,
				d.CurrentNetworkConfig.PCUDPPort, d.CurrentNetworkConfig.DeviceTCPPort, d.IsNewDevice)).ToArray();
		}

		/// <summary>The device list as each UDPDeviceListChanged event saw it.</summary>
		public string[] Changes()
		{
			lock (m_changes)
				return m_changes.ToArray();
		}

		public string[] Protocol()
		{
			lock (m_protocol)
				return m_protocol.ToArray();
		}

		public void Scan(bool clear_list)
		{
			m_server.SendBroadCastScan(null, clear_list);
		}

		/// <summary>What a GUI does: edit the listed device's settings and send them.</summary>
		public void ChangeAddress(ulong mac, string ip, string mask)
		{
			IUDPNetworkDevice device = m_server.GetUDPDeviceList(null).First(d => d.MacAddr == mac);
			device.EditedNetworkConfig.IpAddress = IPAddress.Parse(ip);
			device.EditedNetworkConfig.SubnetMask = IPAddress.Parse(mask);
			m_server.SendEditedNetworkConfig(null, device);
		}

		public bool Stop()
		{
			AppCntl.Instance.ShutDown();
			bool stopped = TestEnv.WaitFor(() => !m_server.ThreadStarted, 10000);
			m_parts.Dispose();
			return stopped;
		}
	}

	/// <summary>Two stand-in devices and the UDP server, each in its own namespace of one private network.</summary>
	public sealed class UdpNetwork : IDisposable
	{
		public const ulong Mac1 = 0x0050C2A1B211, Mac2 = 0x0050C2A1B212;
		public readonly NetNamespaces Net;
		public readonly string Device1;
		public StandInDevice Stand1, Stand2;
		public readonly UdpServerHost Host;
		private readonly AppDomain m_domain;

		public UdpNetwork()
		{
			if (!NetNamespaces.Available)
				return;
			Net = new NetNamespaces();
			try
			{
				Device1 = Net.AddDevice(11);
				string device2 = Net.AddDevice(12);
				NetNamespaces.Run(Device1, () => Stand1 = new StandInDevice(StandInArgs(11, Mac1)));
				NetNamespaces.Run(device2, () => Stand2 = new StandInDevice(StandInArgs(12, Mac2)));
				Host = TestEnv.CreateInDomain<UdpServerHost>("UdpServer", out m_domain);
				NetNamespaces.Run(Net.Server, Host.Start);
			}
			catch (Exception)
			{
				Dispose();
				throw;
			}
		}

		/// <summary>The device port listens on all of the namespace's addresses (a broadcast reaches no socket bound to one address).</summary>
		private static string StandInArgs(int host, ulong mac)
		{
			return string.Format("--kind loggerng --bind 10.231.0.{0} --ip 10.231.0.{0} --udp 5001 --udp-bind 0.0.0.0 --mac {1:X12}", host, mac);
		}

		/// <summary>Stops the server the engine's way; it must end its thread.</summary>
		public void Dispose()
		{
			bool stopped = Host == null || Host.Stop();
			if (m_domain != null)
				AppDomain.Unload(m_domain);
			if (Stand1 != null)
				Stand1.Dispose();
			if (Stand2 != null)
				Stand2.Dispose();
			if (Net != null)
				Net.Dispose();
			if (!stopped)
				throw new InvalidOperationException("the UDP server thread did not end after AppCntl.ShutDown");
		}
	}

	public class UdpServerTests : IClassFixture<UdpNetwork>
	{
		private readonly UdpNetwork m_net;

		public UdpServerTests(UdpNetwork net)
		{
			m_net = net;
		}

		private static string Line(ulong mac, string ip, string mask, int tcp)
		{
			return string.Format("{0:X12} {1} {2} udp=5001 pc=5002 tcp={3} new=True", mac, ip, mask, tcp);
		}

		[NetnsFact]
		public void ScanFindsBothDevicesAndAChangedAddressIsAnsweredAndListed()
		{
			UdpNetwork net = m_net;
			Assert.True(net.Host.Running);
			NetNamespaces.Run(net.Net.Server, () => net.Host.Scan(true));
			string device1 = Line(UdpNetwork.Mac1, "10.231.0.11", "255.0.0.0", net.Stand1.TcpPort);
			string device2 = Line(UdpNetwork.Mac2, "10.231.0.12", "255.0.0.0", net.Stand2.TcpPort);
			Assert.True(TestEnv.WaitFor(() => net.Host.Devices().Contains(device1) && net.Host.Devices().Contains(device2)), string.Join("\n", net.Host.Devices()));

			int changes_before = net.Host.Changes().Length;
			NetNamespaces.Run(net.Net.Server, () => net.Host.ChangeAddress(UdpNetwork.Mac1, "10.231.0.21", "255.255.0.0"));
			Assert.True(net.Stand1.WaitPrinted("NET ip=10.231.0.21 mask=255.255.0.0"));
			Assert.False(net.Stand2.WaitPrinted("NET ", 0));

			// the answer is logged, the list is scanned afresh, and the stand-in's new answer is listed
			string changed = Line(UdpNetwork.Mac1, "10.231.0.21", "255.255.0.0", net.Stand1.TcpPort);
			Assert.True(TestEnv.WaitFor(() => net.Host.Devices().Contains(changed) && net.Host.Devices().Contains(device2)), string.Join("\n", net.Host.Devices()));
			Assert.DoesNotContain(device1, net.Host.Devices());
			Assert.True(TestEnv.WaitFor(() => net.Host.Changes().Skip(changes_before).Any(c => c.Contains(changed))));
			Assert.Contains("DeviceNetworkConfigChangeOk 00-50-C2-A1-B2-11", net.Host.Protocol());
		}

		/// <summary>A GetIPConfig answer as a device sends it (the frame check over its bytes).</summary>
		private sealed class IpConfigAnswer : BinaryFrame
		{
			public IpConfigAnswer(ulong mac, byte host)
			{
				byte[] data = new byte[35];
				BitConverter.GetBytes(mac).Take(6).ToArray().CopyTo(data, 1);
				new byte[] { 10, 231, 0, host }.CopyTo(data, 9);
				new byte[] { 255, 255, 255, 0 }.CopyTo(data, 17);
				BitConverter.GetBytes((ushort)5001).CopyTo(data, 29);
				BitConverter.GetBytes((ushort)5002).CopyTo(data, 31);
				BitConverter.GetBytes((ushort)5100).CopyTo(data, 33);
				InitFrame(false, 30, VersionShort, data, data.Length, 0, 1);
			}
		}

		[NetnsFact]
		public void GarbledAnswerIsIgnored()
		{
			UdpNetwork net = m_net;
			byte[] answer = new IpConfigAnswer(0x0050C2A1B2EE, 30).GetBuffer();
			byte[] garbled = (byte[])answer.Clone();
			garbled[11] ^= 0x40;      // the lowest MAC byte: the frame check no longer fits
			byte[] no_start = (byte[])answer.Clone();
			no_start[0] = 0x02;       // no start byte: the whole datagram is dropped
			NetNamespaces.Run(net.Device1, () =>
			{
				using (UdpClient udp = new UdpClient())
				{
					udp.Send(no_start, no_start.Length, "10.231.0.1", 5002);
					udp.Send(garbled, garbled.Length, "10.231.0.1", 5002);
					udp.Send(answer, answer.Length, "10.231.0.1", 5002);
				}
			});

			// the answer after them is read whole and listed; the garbled ones left no device and no stray bytes
			Assert.True(TestEnv.WaitFor(() => net.Host.Devices().Any(d => d.StartsWith("0050C2A1B2EE 10.231.0.30 "))), string.Join("\n", net.Host.Devices()));
			Assert.DoesNotContain(net.Host.Devices(), d => d.StartsWith("0050C2A1B2AE"));
			Assert.True(net.Host.Running);
		}
	}
}
