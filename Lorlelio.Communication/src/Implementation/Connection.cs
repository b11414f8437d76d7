/*
 * Base class for a byte-stream link to a device. It keeps the destination address and port, the
 * timeout, a retry count, the last device, an active flag and the last error, and leaves open,
 * close, read, write, timeout access and the pending-byte count to subclasses. Subclasses call
 * ResetError when an operation starts and SetError when it fails, so after a false return callers
 * read LastErrorCode and LastErrorDetail. ReadJunk drains pending input using only RxAvail and
 * Read.
 */
using System;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Implementation;
using System.IO.Ports;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Implementation;
using System.Reflection;
using Lorlelio.Communication.Model;
using Lorlelio.Tools.Logging;
using Lorlelio.Tools.StringUtils;

namespace Lorlelio.Communication.Implementation {
    public abstract class Connection : IConnection {

    /// <summary>
    /// Null until the first SetError or ResetError call.
    /// </summary>
    protected string m_last_error_detail;
    protected CommErrorCodeEnum m_last_error_code;
    private Guid m_last_device = System.Guid.Empty;
    private string m_dest_address = "";
    private ushort m_dest_port = 0;
    private bool m_is_active = false;
    /// <summary>
    /// Only exposed through CommunicationRetries; nothing in this class reads it.
    /// </summary>
    private ushort m_communication_retries = 5;
    /// <summary>
    /// Milliseconds, as both subclasses pass it to SerialPort or Socket timeouts.
    /// </summary>
    protected uint m_communication_timeout = 2000;
    private Handshake m_handshake;

    public abstract bool IsOpen();
    public abstract bool Open();
    public abstract void Close();
    public abstract bool Write(byte[] buffer, uint offset, uint message_size);
    public abstract bool Read(byte[] buffer, uint to_read, ref uint offset);
    public abstract uint RxAvail();
    public abstract uint GetCommTimeout();
    public abstract void SetCommTimeout(uint timeout);

    /// <summary>
    /// The base answers false; only SerialConnection overrides it, with true, so a TCP/IP
    /// connection reports false.
    /// </summary>
    public virtual bool IsSerialConnection { get { return false; } }

    public Guid LastDevice {
      get { return m_last_device; }
      set { m_last_device = value; }
    }

    public bool IsActive {
      get { return m_is_active; }
      set { m_is_active = value; }
    }

    protected Connection() {
    }

    protected Connection(string address, uint timeout) {
      m_dest_address = address;
      m_dest_port = 0;
      m_communication_timeout = timeout;
    }

    protected Connection(string address, ushort port, uint timeout) {
      m_dest_address = address;
      m_dest_port = port;
      m_communication_timeout = timeout;
    }

    public string LastErrorDetail {
      get { return m_last_error_detail; }
    }

    public CommErrorCodeEnum LastErrorCode {
      get { return m_last_error_code; }
    }

    protected void SetError(CommErrorCodeEnum error_code, string error_detail) {
      m_last_error_code = error_code;
      m_last_error_detail = error_detail;
    }

    protected void ResetError() {
      m_last_error_code = CommErrorCodeEnum.NoError;
      m_last_error_detail = "";
    }

    public ushort CommunicationRetries {
      get { return m_communication_retries; }
      set { m_communication_retries = value; }
    }

    public string DestinationAddress {
      get { return m_dest_address; }
      set { m_dest_address = value; }
    }

    public ushort DestinationPort {
      get { return m_dest_port; }
      set { m_dest_port = value; }
    }

    /// <summary>
    /// The values are stored before Open runs, so they remain even when Open fails.
    /// </summary>
    public bool Open(string address, ushort port, uint timeout) {
      m_dest_address = address;
      m_dest_port = port;
      m_communication_timeout = timeout;
      return Open();
    }

    public virtual Handshake Handshake {
      get { return m_handshake; }
      set { m_handshake = value; }
    }

    /// <summary>
    /// Loops until RxAvail reports 0. Each round reads exactly rx_avail bytes into a buffer of
    /// rx_avail + 10 and logs them, then asks again because more may have arrived. With 3 bytes
    /// pending it reads 3 into a 13-byte buffer, the next RxAvail gives 0 and the loop ends. It
    /// returns true in every case; a failed Read shows only in LastErrorCode.
    /// </summary>
    public bool ReadJunk(string caller) {
      uint rx_avail = 0;
      uint offset = 0;
      byte[] junk;
      StringUtility su = new StringUtility();

      // if there is any junk stored in the RX buffer read it
      do {

        rx_avail = this.RxAvail();

        if (rx_avail > 0) {
          junk = new byte[rx_avail + 10];

          // Read advances offset by reference, so it is reset each round.
          offset = 0;
          this.Read(junk, rx_avail, ref offset);

          if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_COMM_CONNECTION)) {
            ErrorLog.WriteLog(
                 MethodBase.GetCurrentMethod().DeclaringType + "." +
                 MethodBase.GetCurrentMethod().Name +
                 "(): {0} read {1} Byte - {2}",
                 caller, rx_avail, su.HexDump(junk, (ushort)rx_avail));
          }
        }
      } while (rx_avail > 0);

      return true;
    }
  }
}
