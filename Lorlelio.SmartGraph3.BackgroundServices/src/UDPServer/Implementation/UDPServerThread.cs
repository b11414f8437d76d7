using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.UDP.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.L2PDevice.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Model;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
using Lorlelio.Tools;
using Lorlelio.Tools.StringUtils;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.Locking;

namespace Lorlelio.SmartGraph3.BackgroundServices.UDPServer.Implementation
{
  public class UDPServerThread : ISG3UDPServer
  {
    #region members

    private readonly ISG3DataSource                    m_data_source           = null;
    private readonly ISG3ProtocolManager               m_protocol_manager      = null;
    private readonly IDeviceSettings                   m_device_settings       = null;
    private          Thread                            m_udp_thread            = null;
    private          bool                              m_thread_started        = false;

    private IAppControl                                AppControl
    {
      get
      {
        return AppCntl.Instance;
      }
    }

    /// <summary>
    /// All access to m_device_list from GUI calls and from the server thread goes through this
    /// section.
    /// </summary>
    private readonly CriticalSection                   m_critical_section      = new CriticalSection("UDPServerThread", 5000, DebugFlags.DebugUDPServerLocking);
    private readonly UDPNetworkDeviceList              m_device_list           = new UDPNetworkDeviceList();
    /// <summary>
    /// Only the server thread reads and writes this buffer, through ReadUDP, BytesAvailable and
    /// ReceiveFrame, which drops it after a frame it rejects.
    /// </summary>
    private readonly List <byte>                       m_receive_buffer        = new List<byte>();
    private          DateTime                          m_last_device_scan      = DateTime.MinValue;
    private readonly Socket                            m_udp_server_socket     = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );

    #endregion

    #region constructor

    public UDPServerThread ( ISG3DataSource          data_source, 
                             ISG3ProtocolManager     protocol_manager, 
                             IDeviceSettings         device_settings )
    {
      m_data_source      = data_source;
      m_protocol_manager = protocol_manager;
      m_device_settings  = device_settings;
    }

    #endregion

    #region interface ISG3UDPServer

    //were we send a broadcast-scan and get an answer from an unknown device, it will be added
    //to the device list with <is-new-device == true> only, until the actual user adds it to the system.
    //user may also tag a list of known devices for deletion, when applying this selection to the system,
    //they will be removed from the device-list (see IUDPNetworkDevice.ToBeDeleted)
    //this list is now sent to all guis, to update their current lists

    public IUDPNetworkDeviceList GetUDPDeviceList ( ISG3GuiClient client )
    {
      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      IUDPNetworkDeviceList  udp_device_list = new UDPNetworkDeviceList();
      // If the lock cannot be taken, the caller gets an empty list, never null.
      if ( !m_critical_section.LockSection ( MethodBase.GetCurrentMethod().Name ) )
      {
        return udp_device_list;
      }

      try
      {
        //new devices first
        foreach ( IUDPNetworkDevice dev in m_device_list )
        {
          if ( dev.IsNewDevice == true )
          {
            udp_device_list.AddDevice ( dev );
          }
        }

        //now all others
        foreach ( IUDPNetworkDevice dev in m_device_list ) 
        {
          if ( dev.IsNewDevice == false )
          {
            udp_device_list.AddDevice ( dev );
          }
        }

        return udp_device_list;
      }
      catch ( Exception e )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}",
                          e.ToString ());
        return udp_device_list;
      }
      finally
      {
        m_critical_section.ReleaseSection ( MethodBase.GetCurrentMethod().Name );
      }
    }

    public String GetAddressForDevice ( ISG3GuiClient client, ulong device_mac )
    {
      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      if ( !m_critical_section.LockSection ( MethodBase.GetCurrentMethod().Name ) )
      {
        return "";
      }

      //go thru device-list: if the device was found - return ip
      IUDPNetworkDevice device = null;
      try
      {
        device = m_device_list.GetDevice ( device_mac );
        if ( device != null )
        {
          // A device counts as present only if it has answered since the most recent scan. Entries
          // still listed from older scans yield "" here.
          if ( device.LastIO.Ticks >= m_last_device_scan.Ticks )
          {
            return device.IpAddressString;
          }
        }
      }
      catch ( Exception e )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}",
                          e.ToString ());
        return "";
      }
      finally
      {
        m_critical_section.ReleaseSection ( MethodBase.GetCurrentMethod().Name );
      }

      //not found - start scan
      SendBroadCastScan(client, false);

      //and wait 2 seconds so we hope to have received answer from desiered device
      Thread.Sleep(2000);    //wait a little to give devices time to answer

      // The list is checked again under the lock. If the device did not answer within the wait,
      // the caller gets "".
      if ( !m_critical_section.LockSection ( MethodBase.GetCurrentMethod().Name ) )
      {
        return "";
      }

      //go again thru the list - if the device was found - return ip
      try
      {
        device = m_device_list.GetDevice ( device_mac );
        if ( device != null )
        {
          if ( device.LastIO.Ticks >= m_last_device_scan.Ticks )
          {
            return device.IpAddressString;
          }
        }
        return "";
      }
      catch ( Exception e )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}",
                          e.ToString ());
        return "";
      }
      finally
      {
        m_critical_section.ReleaseSection ( MethodBase.GetCurrentMethod().Name );
      }
    } 

    public Boolean ThreadStarted
    {
      get
      {
        return m_thread_started;    //used when starting server - set back to false when leaving loop
      }
    }

    //start background thread
    public void StartUDPServerThread ( )
    {
      if ( m_thread_started == true )
      {
        if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
        {
          ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): thread already started !?");
        }
        return;
      }

      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      try
      {
        m_udp_thread      =  new Thread(this.RunServer) { Name = "UDPServerThread" };
        m_udp_thread.Start();
        // The flag is set only after Start returns, so a failed start leaves it false.
        m_thread_started  = true;
      }
      catch ( Exception e )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}",
                          e.ToString ());
        m_thread_started  = false;
      }
    }
    #endregion

    #region receive data

    //helper to read data from m_receive_buffer or if no data available from socket (and checking available data size)
    //read in any case without removing data from socket buffer to m_receive_buffer
    //offset will be incremented correctly - given buffer must be large enough to hold requested data from offset on 
    //will return true if requested data <to_read> could be read - m_receive_buffer gets data removed, offset gets incremented
    //returns false if no sufficient data can be read

    private Boolean ReadUDP ( byte[] buffer, UInt32 to_read, ref UInt32 offset )
    {
      try
      {
        if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
        {
          ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
        }

        int size_available = m_udp_server_socket.Available;
        if ( size_available > 0 && m_receive_buffer.Count == 0 )
        {
          byte[]  buffer1    = new byte [size_available];
          // On a datagram socket, Receive returns at most one datagram. Bytes it does not take
          // stay in the socket and are picked up by later calls.
          int     size_rx    = m_udp_server_socket.Receive ( buffer1, 0, size_available, System.Net.Sockets.SocketFlags.None );

          // m_receive_buffer holds the rest of one datagram across calls; the next datagram is
          // taken only once it is empty, so a frame is never assembled from two datagrams.
          for ( int l = 0; l < size_rx; l++ )                                                         //add received data to receive-buffer
          {
            m_receive_buffer.Add ( buffer1[l] );
          }
        }

        #region sufficent size present in receive buffer ?

        if ( to_read > m_receive_buffer.Count )     // size of data in receive buffer not sufficient !
        {
          ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "():  not enough data available - requested {0} available {1}", 
                            to_read, m_receive_buffer.Count);      
          return false;
        }
        // The caller must size buffer so that offset + to_read fits. ReceiveFrame sizes its
        // buffers for exactly this.
        if ( buffer.Length < offset + to_read )                     // buffer too small for requested data !!
        {
          ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "():  buffer too small ! - requested {0} buffer size {1} offset {2}", 
                            to_read, buffer.Length, offset);     
          return false;
        }

        #endregion

        // Bytes are consumed from the front, in arrival order, so the next call continues where
        // this one stopped.
        for ( UInt32 l = 0; l < to_read; l++ )
        {
          buffer[offset + l] = m_receive_buffer[0];
          m_receive_buffer.RemoveAt(0);
        }

        offset += to_read;
        return true;
      }
      catch ( Exception e )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception: {0}", e.ToString());  
        return false;
      }
    }

    private UInt32  BytesAvailable ( )
    {
      // This counts bytes queued in the socket plus bytes already moved into m_receive_buffer.
      // Either one alone would miss data that is waiting.
      return (UInt32)(m_udp_server_socket.Available + m_receive_buffer.Count);
    }

    //helper - receive and convert one binary packet
    //returns true with valid packet or false - SHOULD NEVER occurr !!!

    private Boolean ReceiveFrame  (   out BinaryFrame request )
    {
      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      byte[]                  buffer_1         = null;
      UInt32                  len_read         = 0;

      UInt32                  total_len        = 0;
      byte[]                  buffer_2         = null;
      Boolean                 is_new_protocol  = false;

      StringUtility           dump             = new StringUtility();    //for debugging
      request                                  = null;

      #region read/check frame header

      Int32 header_len = 12;
      buffer_1  = new byte [header_len];

      try
      {
        //read first part of binary frame and parse out CMD, length ...
        if ( !ReadUDP ( buffer_1, (uint)header_len, ref len_read ) ) 
        {
          ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error reading frame header");   
          return false;
        }

        if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
        {
          ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): received {0} byte {1} - offset is {2}", header_len, dump.HexDump(buffer_1,(uint)header_len), len_read);
        }

        // Only content frames are expected on UDP, so a wrong first byte rejects the whole frame
        // instead of searching further in the buffer for a start byte.
        if ( buffer_1[0] != (byte)ProtocolChars.SOH )  // on udp don't scan buffer for SOH, only CONTENT FRAMES should be on UDP
        {
          ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): SOH invalid");    
          m_receive_buffer.Clear ( );
          return false;
        }
        switch (buffer_1[1])
        {
          case BinaryFrame.VersionShort:
            {
              // Version 0x10 frame: the payload length is the single byte at index 6, and the 12
              // header bytes are added. For example, byte 6 = 20 gives a 32-byte frame.
              total_len         = buffer_1[6] + (UInt32)12;
              is_new_protocol   = false;
              break;
            }    
          case BinaryFrame.VersionLong:
            {
              // Version 0x20 frame: the length is the 16-bit value at index 6 in host byte order,
              // plus 13. On a little-endian host, bytes 0x2C,0x00 give 44 + 13 = 57.
              total_len         = BitConverter.ToUInt16 (buffer_1, 6) + (UInt32)13;
              is_new_protocol   = true;
              break;
            }
          default:
            {
              ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): frame version invalid");      
              m_receive_buffer.Clear ( );
              return false;
            }
        }

        #endregion

        #region check for valid length (at least minimum length !)

        buffer_2 = new byte [total_len];
        // len_read is 12 here (the header). The computed total is never below 12, so the header
        // always fits in buffer_2.
        Buffer.BlockCopy (buffer_1, 0, buffer_2, 0, (int)len_read);     //copy the header to working buffer

        // The short-circuit skips the second read when the header already covers the whole frame.
        // Otherwise the read continues at offset 12 into buffer_2.
        if ( ( len_read < total_len )  && ( !ReadUDP ( buffer_2, total_len - len_read, ref len_read ) ) ) 
        {
          ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error reading frame content"); 
          m_receive_buffer.Clear ( );
          return false;
        }

        #endregion

        request = new BinaryFrame ( buffer_2, is_new_protocol );

        return true;
      }
      catch ( Exception e )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}",
                          e.ToString ());
        request = null;
        return false;
      }
    }

    //helper - processes a get IP config response packet - adds or updates the device in list 
    //device-list gets update-time set - that could lead to client not beeing able to send a packet to it
    //anyway - packet should only be sent in case it was in the network, in this case it's OK..
    //in case of new device - send device_list_changed to gui

    private void ProcessReadIPConfigResponse ( ISG3GuiClient client, BinaryFrame   request, ref Boolean device_list_changed)
    {
      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      UInt64     mac   = 0;
      Boolean    dhcp  = true;
      IPAddress  addr, nmask, gw, dns1, dns2;
      UInt16     device_port, pc_port, device_tcp_port;
      IUDPNetworkDevice device = null;
      Boolean    add_device = false;

      device_list_changed = false;

      // Frames of 14 bytes or fewer are ignored, and device_list_changed stays false.
      if ( request.GetTotalLength() <= 14 )
      {
        return;
      }

      if ( request.ParseGetIPConfigResponse(out mac, out dhcp, out addr, out nmask, out gw, out dns1, out dns2, out device_port, out pc_port, out device_tcp_port) )
      {
        // A zero MAC cannot identify a device, so such a response is only logged.
        if ( mac != 0 )
        {
          device = m_device_list.GetDevice ( mac );     //returns null if no device with this mac reported before

          if ( device == null )
          {
            // A newly seen device is stamped with the current scan time and the current time.
            device     = new UDPNetworkDevice ( m_last_device_scan, DateTime.Now );
            add_device = true;
          }

          //devices are never deleted without user interaction !! (we set <is-new-device> to false only in network-manager => add devices,delete devices)
          device.MacAddr                                = mac;
          device.CurrentNetworkConfig.IpAddress         = addr;
          device.CurrentNetworkConfig.SubnetMask        = nmask;
          device.CurrentNetworkConfig.DefaultGateway    = gw;
          device.CurrentNetworkConfig.DHCPActive        = dhcp;
          device.CurrentNetworkConfig.PrimaryDNS        = dns1;
          device.CurrentNetworkConfig.SecondaryDNS      = dns2;
          device.CurrentNetworkConfig.DeviceUDPPort     = device_port;
          device.CurrentNetworkConfig.PCUDPPort         = pc_port;
          device.CurrentNetworkConfig.DeviceTCPPort     = device_tcp_port;
          // The edited settings are reset to what the device reports, so any unsent edit for this
          // device is replaced on every read-config response.
          device.SetEditedValues ();     //maintain NetworkConfig to EditedNetworkConfig too

          if ( add_device )
          {
            if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
            {
              ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): received UDP <ip config> from new device with ip {0}", addr);
            }

            //check-if-is-really-new-device: mac-address known in system:
            IDevice find_device = m_data_source.GetDeviceByDeviceSpecificId(client, mac, DeviceTypeEnum.LoggerNGDevice);
            if ( find_device == null)
            {
              device.IsNewDevice = true;   //show it to user in udp interface device-list
            }
            else
            {
              device.IsNewDevice = false;  //do not show it to the user in udp interface device-list
              device.DeviceName  = find_device.DeviceDisplayName;
            }

            m_device_list.AddDevice ( device );
          } 
          else 
          {
            //if it is a new device and mac-address has been added to system in the meantime (gui) - remove from list in store
            if ( device.IsNewDevice == true )
            {
              IDevice find_device = m_data_source.GetDeviceByDeviceSpecificId(client, mac, DeviceTypeEnum.LoggerNGDevice);
              if ( find_device != null ) 
              {
                device.IsNewDevice = false;  //do not show it to the user in udp interface device-list
                device.DeviceName  = find_device.DeviceDisplayName;
              }
            }

            if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
            {
              ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): received UDP <ip config> from known device with ip {0}", addr);
            }

            // This refreshes the last-IO time, which GetAddressForDevice compares with the last
            // scan time.
            m_device_list.UpdateLastIO ( mac );
          }

          // This is set for known devices too, so every valid read-config response makes the GUIs
          // refresh.
          device_list_changed = true;     //set in any case
          return;
        }
        else
        {
          ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): received network configuration without MAC address set !?");
          return;
        }
      }
    }

    //helper - processes a set IP config response packet - adds or updates the device in list 
    //a set-config-response may arrive just before updating with new config (because it's a broadcast, all devices answer ...)
    //so it could happen that this one is lost (if no correct answer comes from target device)
    //device-list gets update-time set - that could lead to client not beeing able to send a packet to it
    //anyway - packet should only be sent in case it was in the network, in this case it's OK..

    private void ProcessSetIpConfigResponse ( ISG3GuiClient client, BinaryFrame request, ref Boolean device_config_changed)
    {
      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      device_config_changed    = false;

      UInt64        mac        = 0;
      IUDPNetworkDevice device = null;

      if ( request.ParseSetIPConfigResponse(out mac) )      //device sends back configuration setting succesful
      {
        device = m_device_list.GetDevice ( mac );

        if ( device != null )
        {
          device.ConfigChangeRequestPending      = false;
          device.ConfigChangeResponseReceived    = true;
          device.ConfigChangeSuccessful          = true;
          // On success the edited settings become the current ones. A deep copy keeps later edits
          // from changing the current settings.
          device.CurrentNetworkConfig            = device.EditedNetworkConfig.DeepClone();     //make new network config out of the one edited ...

          if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
          {
            ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): received UDP <SET ip config response> from known device with ip {0}", 
                              device.CurrentNetworkConfig.IpAddress.ToString());
          }

          //protocol new set device config success - create special event
          m_protocol_manager.AddEvent(client, false, ElementTypeEnum.Device, Guid.Empty, EventTypeEnum.DeviceNetworkConfigChangeOk, SG3ErrorCodeEnum.NoError, device.MacAddrString, "", true, true);

          // The caller reacts to this flag with a new scan that clears the list, so the device is
          // listed again with the settings it now reports.
          device_config_changed = true;     //set in any case
          return;
        }
        else
        {
          if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
          {
            ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): received response from unknown device/mac address {0}", mac.ToString ( "X8" ));
          }
        }
      }
      else
      {
        // The parse may fail before the MAC is filled in, so a zero MAC means the response cannot
        // be matched to a device.
        if ( mac != 0)  //don't even be sure if MAC was parsed out
        {
          device = m_device_list.GetDevice ( mac );

          if ( device != null )
          {
            device.ConfigChangeRequestPending      = false;
            device.ConfigChangeResponseReceived    = true;
            device.ConfigChangeSuccessful          = false;
            // On failure the edited settings are restored from the current ones, discarding the
            // rejected edit.
            device.EditedNetworkConfig             = device.CurrentNetworkConfig.DeepClone();     //get old config back ...

            //protocol new set device config failure - create special event
            m_protocol_manager.AddEvent(client, true, ElementTypeEnum.Device, Guid.Empty, EventTypeEnum.DeviceConfigWriteError, SG3ErrorCodeEnum.NoError, device.MacAddrString, "", true, true);

            return;
          }
          else
          {
            if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
            {
              ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): received response from unknown device/mac address {0}",
                                mac.ToString ("X8"));
            }
          }
        }
        else
        {
          ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error parsing message!");
        }

      }
    }

    //send config change to device 
    //called from gui interface
    //no check for errors in existing config-change: just overwrite
    //but set ConfigChangeResponseReceived to false, so gui can check for new answer

    public void SendEditedNetworkConfig   ( ISG3GuiClient client, IUDPNetworkDevice udp_dev )
    {
      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      SetIPConfigRequest message = new SetIPConfigRequest(udp_dev.MacAddr, false, 
                                                          udp_dev.EditedNetworkConfig.DHCPActive, 
                                                          udp_dev.EditedNetworkConfig.IpAddress, 
                                                          udp_dev.EditedNetworkConfig.SubnetMask,
                                                          udp_dev.EditedNetworkConfig.DefaultGateway, 
                                                          udp_dev.EditedNetworkConfig.PrimaryDNS,
                                                          udp_dev.EditedNetworkConfig.SecondaryDNS,       
                                                          udp_dev.EditedNetworkConfig.DeviceUDPPort, 
                                                          udp_dev.EditedNetworkConfig.PCUDPPort,  
                                                          udp_dev.EditedNetworkConfig.DeviceTCPPort);

      //broadcast address to device
      SendBroadCastData(message.GetBuffer(),  udp_dev.CurrentNetworkConfig.DeviceUDPPort);

      // These flags are set after sending, so a GUI sees a pending request without an answer until
      // a set-config response arrives.
      udp_dev.ConfigChangeRequestPending      = true;
      udp_dev.ConfigChangeResponseReceived    = false;
    }

    //seperated sub-function for internal processing of UDP messages only - may deliver answer to client (or not, when answer is for our client - ignoring this client)
    //if server-processed in bus-manager
    //gui is informed with udp_device_list_changed event

    private Boolean  ProcessMessage   ( ISG3GuiClient client, BinaryFrame request, 
                                        ref Boolean device_list_changed, ref Boolean device_config_changed )
    {
      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      device_list_changed   = false;
      device_config_changed = false;

      try
      {
        switch (request.GetCmd())
        {
          // Both handlers and the default case return true, so the caller sees false only when an
          // exception was thrown.
          case 30:     //read current ip configuration
          {
            ProcessReadIPConfigResponse(client, request, ref device_list_changed);
            return true;
          }
          case 31:     //set ip configuration
          {
            ProcessSetIpConfigResponse(client, request, ref device_config_changed);
            return true;
          }
          default:
          {
            ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): unknown/invalid request received");
            return true;
          }
        }
      } 
      catch ( Exception e ) 
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0} processing message",
                          e.ToString());

        return false;
      }
    }

    //needed from outside too !!! 
    //e.g. when user presses the scan button - a new scan is started, and the list cleared

    public void SendBroadCastScan(ISG3GuiClient client, Boolean clear_list)
    {
      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      // The scan time is taken before the list is cleared or updated, so devices answering this
      // scan have a last-IO time at or after it.
      m_last_device_scan = DateTime.Now;

      // Clearing drops every entry, known devices included. Without clearing, entries are only
      // restamped with the new scan time.
      if ( m_critical_section.LockSection ( MethodBase.GetCurrentMethod().Name ) )
      {
        try
        {
          if ( clear_list )
            m_device_list.ClearList ( );
          else 
            m_device_list.UpdateLastScanTime ( m_last_device_scan );
        }
        finally
        {
          m_critical_section.ReleaseSection ( MethodBase.GetCurrentMethod().Name );
        }
      }

      // The GUIs are told before the request goes out, so a cleared list is shown at once. Answers
      // then arrive through further change events.
      InvokeUDPDeviceListChanged (client);      //send to all clients

      //UDP scan action
      byte[] message_data = new GetIPConfigRequest().GetBuffer ( );

      //broadcast address to devices
      SendBroadCastData(message_data,  m_device_settings.DefaultDeviceUDPPort);
    }

    public event UDPDeviceListChangedEvent UDPDeviceListChanged;

    private void InvokeUDPDeviceListChanged ( ISG3GuiClient client )
    {
      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      if ( UDPDeviceListChanged != null )
      {
        UDPDeviceListChanged ( this, new UDPDeviceListChangedEventArguments(client) );
      }
    }
    
    #endregion

    #region backgroundThread

    //helper - sends udp broadcast
    //throws other problems
    private void SendBroadCastData ( byte[] data, Int32 port )
    {
      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      IPAddress addr = IPAddress.Parse(m_device_settings.UDPBroadcastAddress);

      try
      {
        // A separate short-lived socket sends, while the bound server socket only receives on the
        // PC port.
        Socket socket_send = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        IPEndPoint endpoint_out = new IPEndPoint(addr, port);

        // Without the Broadcast option, sending to the broadcast address fails with a
        // SocketException.
        socket_send.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
        socket_send.SendTo(data, endpoint_out);
        socket_send.Close();
      }
      catch (SocketException e)
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", 
                          e.ToString ());
      }
      catch (Exception e)
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "() exception {0}", 
                          e.ToString ());
        throw;
      }
    }

    //helper to add dummy-entries to device-list

    void AddDummyDevice ( )
    {
      IUDPNetworkDevice new_device;

      new_device  = new UDPNetworkDevice ( m_last_device_scan, DateTime.Now );
      new_device.IsNewDevice = false;
      new_device.DeviceName = "Dummy1";
      new_device.LastIO     = DateTime.Now;
      new_device.MacAddr = 0x5345A26C3001;
      new_device.CurrentNetworkConfig.DefaultGateway = IPAddress.Parse("192.168.177.1");
      new_device.CurrentNetworkConfig.DeviceTCPPort = m_device_settings.DefaultDeviceTCPPort;
      new_device.CurrentNetworkConfig.DeviceUDPPort = m_device_settings.DefaultDeviceUDPPort;
      new_device.CurrentNetworkConfig.DHCPActive = true;
      new_device.CurrentNetworkConfig.IpAddress = IPAddress.Parse("192.168.177.24");
      new_device.CurrentNetworkConfig.SubnetMask = IPAddress.Parse("255.255.255.0");
      new_device.CurrentNetworkConfig.PCUDPPort = m_device_settings.DefaultPCUDPPort;
      m_device_list.AddDevice(new_device);

      new_device = new UDPNetworkDevice ( m_last_device_scan, DateTime.Now );
      new_device.IsNewDevice = false;
      new_device.DeviceName = "Dummy2";
      new_device.LastIO = DateTime.Now;
      new_device.MacAddr = 0x5345A26C3002;
      new_device.CurrentNetworkConfig.DefaultGateway = IPAddress.Parse("192.168.177.1");
      new_device.CurrentNetworkConfig.DeviceTCPPort = m_device_settings.DefaultDeviceTCPPort;
      new_device.CurrentNetworkConfig.DeviceUDPPort = m_device_settings.DefaultDeviceUDPPort;
      new_device.CurrentNetworkConfig.DHCPActive = true;
      new_device.CurrentNetworkConfig.IpAddress = IPAddress.Parse("192.168.177.24");
      new_device.CurrentNetworkConfig.SubnetMask = IPAddress.Parse("255.255.255.0");
      new_device.CurrentNetworkConfig.PCUDPPort = m_device_settings.DefaultPCUDPPort;
      m_device_list.AddDevice(new_device);

      new_device = new UDPNetworkDevice ( m_last_device_scan, DateTime.Now );
      new_device.IsNewDevice = true;
      new_device.LastIO = DateTime.Now;
      new_device.MacAddr = 0x5345A26C3000;
      new_device.CurrentNetworkConfig.DefaultGateway = IPAddress.None;
      new_device.CurrentNetworkConfig.DeviceTCPPort = m_device_settings.DefaultDeviceTCPPort;
      new_device.CurrentNetworkConfig.DeviceUDPPort = m_device_settings.DefaultDeviceUDPPort;
      new_device.CurrentNetworkConfig.DHCPActive = false;
      new_device.CurrentNetworkConfig.IpAddress = IPAddress.Parse("192.168.177.14");
      new_device.CurrentNetworkConfig.SubnetMask = IPAddress.Parse("255.255.255.0");
      new_device.CurrentNetworkConfig.PCUDPPort = m_device_settings.DefaultPCUDPPort;
      m_device_list.AddDevice(new_device);
    }          

    //core-routine for backgroundThread:
    //start UDP-server

    private void RunServer()
    {
      BinaryFrame     request       = null;

      //# this is the socket we get UDP answers from all devices;
      //# it gets bound to the default PC UDP port on all local addresses
      IPEndPoint endpoint_in = new IPEndPoint(IPAddress.Any, m_device_settings.DefaultPCUDPPort);

      // Timeouts keep socket calls from blocking the loop for more than a second.
      m_udp_server_socket.SendTimeout    = 1000;            //in millisecond
      m_udp_server_socket.ReceiveTimeout = 1000;            //in millisecond

      if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): called");
      }

      try
      {
        // If the bind fails, for example because the port is in use, the outer catch logs it,
        // raises a network error event and marks the thread as stopped.
        m_udp_server_socket.Bind ( endpoint_in );

        // The first scan is sent only if no scan has happened yet, whether triggered from the GUI
        // or through GetAddressForDevice.
        if ( m_last_device_scan.Equals ( DateTime.MinValue ) )
        {
          SendBroadCastScan ( null, false );
        }

        while ( AppControl.KeepRunning )
        {
          #region check for data dispatch

          // Data is polled every 500 ms instead of blocking on Receive, so KeepRunning is checked
          // regularly.
          if ( BytesAvailable () > 0 )
          {
            try
            {
              if ( ReceiveFrame( out request ) ) 
              {
                Boolean ret_device_list_changed    = false;
                Boolean ret_device_config_changed  = false;

                //try to avoid timeout on lock !!
                if ( !m_critical_section.LockSection ( MethodBase.GetCurrentMethod().Name ) )
                {
                  Thread.Sleep ( 500 );    
                  continue;
                }

                try
                {
                  if ( ProcessMessage( null, request, ref ret_device_list_changed, ref ret_device_config_changed ) )
                  {
                    if ( ErrorLog.IsDebugLevelActive ( DebugFlags.DebugUDPServer ) )
                    {
                      ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): received message via UDP OK !");
                    }
                  }
                }
                catch ( Exception e )
                {
                  ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}",
                                    e.ToString ());
                }
                finally
                {
                  m_critical_section.ReleaseSection ( MethodBase.GetCurrentMethod().Name );
                }

                // Events and the rescan happen after the lock is released. Handlers that call
                // GetUDPDeviceList and SendBroadCastScan then do not wait on this thread.
                if ( ret_device_list_changed )
                {
                  InvokeUDPDeviceListChanged ( null );
                }
                if ( ret_device_config_changed )
                {
                  // After a device has accepted new settings, the list is cleared and rebuilt from
                  // fresh answers.
                  SendBroadCastScan ( null, true );
                }
              }
            }
            catch ( Exception e )      //unknown exception (process-message).....
            {
              ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}",
                                e.ToString ());
            }
          }

          #endregion

          Thread.Sleep( 500 );
        }

        // The server socket is closed when the loop ends, so the thread cannot be restarted on the
        // same instance.
        m_udp_server_socket.Close();
        // Resetting the flag lets StartUDPServerThread pass its check again.
        m_thread_started  = false;  //we're down ...
      }
      catch ( Exception e )
      {
        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): exception {0}",
                          e.ToString ());

        m_protocol_manager.AddEvent(null, true, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.CommunicationError, SG3ErrorCodeEnum.ErrorSocketBind, "", e.ToString(), true, true);

        m_udp_server_socket.Close();
        m_thread_started  = false;  //we're down ...
      }
    }
    #endregion
  }
}
