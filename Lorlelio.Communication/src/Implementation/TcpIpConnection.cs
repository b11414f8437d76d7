/*
 * Carries the Connection contract over a TCP socket. Open creates an IPv4 stream socket when none
 * is held, treats DestinationAddress as a dotted IPv4 literal when it parses as one and otherwise
 * resolves it by DNS. It then connects to DestinationPort and sets the receive timeout and
 * no-delay. Failures in Write, Read, RxAvail and the connect step are recorded with SetError and
 * followed by Close, which disposes the socket and sets it to null, so the next Open starts with a
 * fresh socket. The timeout is kept in m_communication_timeout and copied to the socket whenever
 * one exists.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Implementation;
using Lorlelio.Tools.Logging;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Lorlelio.Communication.Implementation {
  public class TcpIpConnection : Connection {
    /// <summary>
    /// Null before the first Open and after Close, which every Read, Write and RxAvail failure
    /// calls.
    /// </summary>
    private Socket m_socket = null;

    public TcpIpConnection(string dest_addr, ushort dest_port, uint timeout) : base(dest_addr, dest_port, timeout){
    }

    /// <summary>
    /// Wraps an existing socket; address, port and timeout keep their defaults and the socket's own
    /// receive timeout is left unchanged.
    /// </summary>
    public TcpIpConnection(Socket socket) {
      m_socket = socket;
    }

    public override bool Open() {
      try {
        if (m_socket == null) {
          m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        IPAddress ip_address = null;
        // Only null is rejected here; an empty string goes on to the pattern check and DNS.
        if (DestinationAddress == null) {
          ErrorLog.WriteLog(
                MethodBase.GetCurrentMethod().DeclaringType + "." +  
                MethodBase.GetCurrentMethod().Name + 
                "(): no host/ip address specified !");
          SetError(CommErrorCodeEnum.ErrorNoIpOrHostName,"");

          return false;
        }

        // Ueberpruefe ob wir eine gueltige IP-V4-Adresse haben
        bool validIpName = false;
        // Matches four dot-separated numbers from 0 to 255 anywhere in the string, bounded only by
        // word breaks. So "10.0.0.1.5" matches on its first four parts; IPAddress.Parse then
        // throws and the name falls through to DNS.
        Regex validIpAddressRegex = new Regex("\\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\b");
        if (validIpAddressRegex.Match(DestinationAddress).Success) {
          try {
            ip_address = IPAddress.Parse(DestinationAddress);
            validIpName = true;
          }
          catch(Exception e) {
            ErrorLog.WriteLog(
                MethodBase.GetCurrentMethod().DeclaringType + "." +
                MethodBase.GetCurrentMethod().Name + 
                "(): exception {0} parsing IP address {1} - not a valid address ?", e.ToString(), DestinationAddress);
            validIpName = false;
          }
        }
        else {
          validIpName = false;
        }

        if (!validIpName) {
          // Keine gueltige IP-V4-Adresse. Nehme es als Hostnamen an und versuche es aufzuloesen
          try {
            // Takes the first resolved address of the socket's address family; if there is none,
            // ip_address stays null and is reported below.
            ip_address = Array.Find(Dns.GetHostEntry(DestinationAddress).AddressList,
                                    a => a.AddressFamily == m_socket.AddressFamily);
          }
          catch (SocketException e) {
            ErrorLog.WriteLog("TcpIpConnection.Open(): invalid ip address/host name {0} {1}",
                              DestinationAddress, e.ToString());
            SetError(CommErrorCodeEnum.ErrorInvalidIpOrHostName, DestinationAddress);
            return false;
          }
        }

        if (ip_address != null) {
          IPEndPoint end_point = new IPEndPoint(ip_address,DestinationPort);
          // Blocks until connected or failed; a refusal or unreachable host throws
          // SocketException, handled below as ErrorSocketConnectException with the socket closed.
          m_socket.Connect(end_point);
        }
        else {
          ErrorLog.WriteLog("TcpIpConnection.Open(): invalid ip address/host name {0}",
                            DestinationAddress);
          SetError(CommErrorCodeEnum.ErrorInvalidIpOrHostName, DestinationAddress);
          return false;
        }

        // SendTimeout 0 means sends never time out; NoDelay turns off Nagle batching so short
        // frames are sent at once.
        m_socket.SendTimeout = 0;
        m_socket.ReceiveTimeout = (int)m_communication_timeout;
        m_socket.NoDelay = true;

        return true;
      }
      catch (ArgumentNullException e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_TCPIP_COMM)) {
          ErrorLog.WriteLog("TcpIpConnection.Open: ArgumentNullException: {0}", e.ToString());
        }

        SetError(CommErrorCodeEnum.ErrorArgumentnullException, e.Message);
        Close();
        return false;
      }
      catch (SocketException e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_TCPIP_COMM)) {
          ErrorLog.WriteLog("TcpIpConnection.Open: SocketException: {0}", e.ToString());
        }

        SetError(CommErrorCodeEnum.ErrorSocketConnectException, e.Message);
        Close();
        return false;
      }
      catch (Exception e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_TCPIP_COMM)) {
          ErrorLog.WriteLog("TcpIpConnection.Open: Exception: {0}", e.ToString());
        }

        SetError(CommErrorCodeEnum.ErrorSocketConnect, e.Message);
        Close();
        return false;
      }
    }

    /// <summary>
    /// Prefers the live socket's value, which may differ from the stored one for a wrapped socket.
    /// </summary>
    public override uint GetCommTimeout() {
      if (m_socket != null) {
        return (uint)m_socket.ReceiveTimeout;
      }
      else{
        return m_communication_timeout;        
      }
    }

    /// <summary>
    /// Always stored, so a value set while no socket exists is applied by the next Open.
    /// </summary>
    public override void SetCommTimeout(uint timeout) {
      if (m_socket != null) {
        m_socket.ReceiveTimeout = (int)timeout;        
      }

      m_communication_timeout = timeout;
    }

    

    public override bool IsOpen() {
      if (m_socket != null) {
        try {
          // Poll reports readable both when data waits and when the connection has been closed or
          // reset, so readable with no bytes available means closed. With 5 bytes waiting it
          // returns true; after a graceful close it returns false. If Poll throws,
          // Socket.Connected decides.
          return !(m_socket.Poll(0, SelectMode.SelectRead) && (m_socket.Available == 0));
        }
        catch (Exception e) {
          if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_TCPIP_COMM)) {
            ErrorLog.WriteLog(
                  MethodBase.GetCurrentMethod().DeclaringType + "." +  
                  MethodBase.GetCurrentMethod().Name + 
                  "(): exception {0} polling socket", e.ToString());
          }          
        }

        return m_socket.Connected;
      }
      else{
        return false;
      }
    }

    /// <summary>
    /// Each step has its own try, so a failed Shutdown, for example on a socket that never
    /// connected, still lets Close and Dispose run. A second call finds null and does nothing.
    /// </summary>
    public override void Close() {
      if (m_socket != null) {
        try {
          m_socket.Shutdown(SocketShutdown.Both);
        }
        catch (Exception e) {
          if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_TCPIP_COMM)) {
            ErrorLog.WriteLog(
                  MethodBase.GetCurrentMethod().DeclaringType + "." +  
                  MethodBase.GetCurrentMethod().Name + 
                  "(): exception {0} shutting down socket", e.ToString());
          }
        }

        try {
          m_socket.Close();
        } 
        catch (Exception e) {
          if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_TCPIP_COMM)) {
            ErrorLog.WriteLog(
                  MethodBase.GetCurrentMethod().DeclaringType + "." +  
                  MethodBase.GetCurrentMethod().Name + 
                  "(): exception {0} closing socket", e.ToString());
          }
        }

        try {
          m_socket.Dispose();
        }
        catch (Exception e) {
          if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_TCPIP_COMM)) {
            ErrorLog.WriteLog(
                  MethodBase.GetCurrentMethod().DeclaringType + "." +  
                  MethodBase.GetCurrentMethod().Name + 
                  "(): exception {0} disposing socket", e.ToString());
          }
        }

        m_socket = null;
      }

      return; // no more guarantee and in particular not on this low level
    }

    /// <summary>
    /// With m_socket null this throws; the exception is caught and recorded as ErrorSocketWrite.
    /// </summary>
    public override bool Write(byte[] buffer, uint offset, uint message_size) {
      try {
        ResetError();
        m_socket.Send(buffer, (int)offset, (int)message_size, SocketFlags.None);

        return true;
      }
      catch (Exception e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_TCPIP_COMM)) {
          ErrorLog.WriteLog("TcpIPConnection.Write(): exception: {0}", e.ToString());
        }

        SetError(CommErrorCodeEnum.ErrorSocketWrite, e.Message);
        Close();
        return false;
      }
    }

    /// <summary>
    /// Loops because Receive may return fewer bytes than requested, asking each time for the rest
    /// at the advanced offset. With to_read 8, calls returning 5 and then 3 move offset from 0 to 5
    /// to 8. A receive timeout throws, so it records ErrorSocketRead and closes the connection.
    /// </summary>
    public override bool Read(byte[] buffer, uint to_read, ref uint offset) {
      int num_read = 0;
      uint bytes_read = 0;

      try {
        ResetError();
        while (bytes_read < to_read) {
          num_read = m_socket.Receive(buffer, (int)offset, (int)(to_read - bytes_read), SocketFlags.None);
          // With a nonzero size, Receive returns 0 only when the peer has closed. Turning that
          // into a ConnectionReset exception sends it through the same error path instead of
          // looping with no progress.
          if (num_read == 0) {
            throw new SocketException((int)SocketError.ConnectionReset);
          }
          bytes_read = (uint)(bytes_read + num_read);
          offset = (uint)(offset + num_read);
        }

        return true;
      }
      catch (Exception e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_TCPIP_COMM)) {
          ErrorLog.WriteLog("TcpIPConnection.Read(): exception: {0}", e.ToString());
        }

        SetError(CommErrorCodeEnum.ErrorSocketRead, e.Message);
        Close();
        return false;
      }
    }

    /// <summary>
    /// With no socket the access throws, is caught, and 0 is returned, which ends ReadJunk's loop.
    /// </summary>
    public override uint RxAvail() {
      try {
        return (uint)m_socket.Available;
      }
      catch (Exception e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_TCPIP_COMM)) {
          ErrorLog.WriteLog("TcpIPConnection.RxAvail(): exception: {0}", e.ToString());
        }

        SetError(CommErrorCodeEnum.ErrorSocketRead, e.Message);
        Close();
        return 0;
      }
    }
  }
}
