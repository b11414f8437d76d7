/*
 * Tests TcpIpConnection against a TcpListener on the loopback address that the test class owns.
 * Each test opens a connection, takes the accepted socket as the peer, and drives the exchange
 * from that side. It sends bytes, delays them, withholds them, closes them or refuses the
 * connection, and then checks the connection's return values, its read offset, LastErrorCode and
 * IsOpen. The listener starts in the constructor. Dispose closes any peer socket that is still set
 * and then stops the listener.
 */
namespace SmartGraph3.Tests.Communication
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using Lorlelio.Communication.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Communication.Implementation;
	using SmartGraph3.Tests.Engine;
	using Xunit;

	/// <summary>
	/// TcpIpConnection against a loopback peer (a TcpListener on 127.0.0.1).
	/// </summary>
	public class TcpIpConnectionTests : IDisposable
	{
		/// <summary>
		/// Port 0 lets the system choose a free port, which is read back from LocalEndpoint after
		/// Start.
		/// </summary>
		private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
		private Socket m_peer;

		public TcpIpConnectionTests()
		{
			m_listener.Start();
		}

		public void Dispose()
		{
			if (m_peer != null)
			{
				m_peer.Close();
			}
			m_listener.Stop();
		}

		private TcpIpConnection OpenConnection(uint timeout)
		{
			ushort port = (ushort)((IPEndPoint)m_listener.LocalEndpoint).Port;
			TcpIpConnection connection = new TcpIpConnection("127.0.0.1", port, timeout);
			// Open can succeed before AcceptSocket is called because the listener queues the
			// connection, so the accept comes after Open.
			Assert.True(connection.Open());
			m_peer = m_listener.AcceptSocket();
			return connection;
		}

		[Fact]
		public void WritesAndReadsAFrameThatArrivesInParts()
		{
			TcpIpConnection connection = OpenConnection(2000);
			Assert.True(connection.IsOpen());

			// Offset 1 and count 3 send the bytes 1, 2 and 3, which is what the peer must receive.
			Assert.True(connection.Write(new byte[] { 0, 1, 2, 3, 4 }, 1, 3));
			byte[] received = new byte[3];
			Assert.Equal(3, m_peer.Receive(received));
			Assert.Equal(new byte[] { 1, 2, 3 }, received);

			m_peer.Send(new byte[] { 10, 11 });
			// a thread of its own: a busy thread pool (other tests) must not delay the late part
			Thread late_part = new Thread(() => { Thread.Sleep(200); m_peer.Send(new byte[] { 12, 13 }); });
			late_part.Start();
			byte[] buffer = new byte[6];
			uint offset = 1;
			// The read asks for 4 bytes at offset 1. Bytes 10 and 11 arrive at once and bytes 12
			// and 13 arrive 200 ms later, well inside the 2000 ms timeout, so the offset ends at 1
			// + 4 = 5 and buffer[0] and buffer[5] stay 0.
			Assert.True(connection.Read(buffer, 4, ref offset));
			Assert.Equal(5u, offset);
			Assert.Equal(new byte[] { 0, 10, 11, 12, 13, 0 }, buffer);
			Assert.Equal(CommErrorCodeEnum.NoError, connection.LastErrorCode);
			late_part.Join();
			connection.Close();
		}

		[Fact]
		public void ReadTimesOutWithSocketReadErrorAndCloses()
		{
			TcpIpConnection connection = OpenConnection(300);
			m_peer.Send(new byte[] { 7 });

			byte[] buffer = new byte[4];
			uint offset = 0;
			// Only 1 of the 4 bytes arrives within the 300 ms timeout. The read fails, but the
			// offset still counts the byte it received.
			Assert.False(connection.Read(buffer, 4, ref offset));
			Assert.Equal(1u, offset);
			Assert.Equal(CommErrorCodeEnum.ErrorSocketRead, connection.LastErrorCode);
			Assert.False(connection.IsOpen());
		}

		[Fact]
		public void PeerClosingIsSeenByIsOpenAndRead()
		{
			TcpIpConnection connection = OpenConnection(2000);
			// Shutdown before Close ends both directions. The field is set to null so that Dispose
			// does not close the socket again.
			m_peer.Shutdown(SocketShutdown.Both);
			m_peer.Close();
			m_peer = null;

			// The connection may notice the closed peer only after a while, so IsOpen is polled
			// for up to 5 s.
			Assert.True(TestEnv.WaitFor(() => !connection.IsOpen(), 5000));
			byte[] buffer = new byte[2];
			uint offset = 0;
			Assert.False(connection.Read(buffer, 2, ref offset));
			Assert.Equal(CommErrorCodeEnum.ErrorSocketRead, connection.LastErrorCode);
		}

		[Fact]
		public void OpenToAClosedPortGivesConnectError()
		{
			ushort port = (ushort)((IPEndPoint)m_listener.LocalEndpoint).Port;
			// The listener is stopped before connecting, so nothing listens on the port and the
			// connect attempt is refused.
			m_listener.Stop();
			TcpIpConnection connection = new TcpIpConnection("127.0.0.1", port, 1000);

			Assert.False(connection.Open());
			Assert.Equal(CommErrorCodeEnum.ErrorSocketConnectException, connection.LastErrorCode);
			Assert.False(connection.IsOpen());
		}
	}
}
