/*
 * Drives a SerialPort as a Connection, using DestinationAddress as the port name. Open applies
 * fixed line settings, opens the port and drains pending input with ReadJunk. It turns each
 * exception type into its own CommErrorCodeEnum via SetError and returns false instead of
 * throwing. Write and Read also record failures rather than throw, and Read fetches one byte at a
 * time until the requested count is reached.
 */
using System;
using System.IO.Ports;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Implementation;
using System.Reflection;
using Lorlelio.Tools.Logging;
using Lorlelio.Communication.Model;

namespace Lorlelio.Communication.Implementation {
  public class SerialConnection : Connection {

    /// <summary>
    /// Created once and never replaced, so Close and a later Open reuse the same SerialPort
    /// instance.
    /// </summary>
    private readonly SerialPort m_port = new SerialPort();

    public SerialConnection(string port_name, uint timeout) : base(port_name, timeout){
    }

    public override bool IsSerialConnection { get { return true; } }

    public override bool Open() {
      try {
        // An already open port keeps its settings; only pending input is drained and the error
        // cleared.
        if (m_port.IsOpen == true) {
          ErrorLog.WriteLog(
                          MethodBase.GetCurrentMethod().DeclaringType + "." +  
                          MethodBase.GetCurrentMethod().Name + 
                          "(): port already expand !");

          ReadJunk("SerialConnection.Open()");
          ResetError();
          return true;
        }

        m_port.PortName = this.DestinationAddress;
        m_port.BaudRate = 19200;
        m_port.Parity = Parity.None;
        m_port.DataBits = 8;
        m_port.StopBits = StopBits.One;
        m_port.Handshake = Handshake.RequestToSend;
        // Cast unchecked from uint: uint.MaxValue becomes -1, which SerialPort treats as infinite.
        // Other values above int.MaxValue turn negative, are rejected with
        // ArgumentOutOfRangeException and end up as ErrorInvalidPortConfig.
        m_port.ReadTimeout = (int)m_communication_timeout;
        m_port.WriteTimeout = (int)m_communication_timeout;
        m_port.RtsEnable = true;
        m_port.DtrEnable = true;
        m_port.Open();

        // discard any junk lying in receive buffer
        this.ReadJunk("SerialConnection.Open()");

        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_SERIAL_COMM)) {
          ErrorLog.WriteLog("SerialConnection.Open(): port {0} opened OK", m_port.PortName);
        }

        ResetError();
        return true;
      }
      catch (InvalidOperationException e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_SERIAL_COMM)) {
          ErrorLog.WriteLog("SerialConnection.Open(): port in use {0}", e.Message);
        }

        SetError(CommErrorCodeEnum.ErrorConnectionInUse, e.Message);
      }
      catch (ArgumentOutOfRangeException e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_SERIAL_COMM)) {
          ErrorLog.WriteLog("SerialConnection.Open(): invalid port configuration {0}", e.Message);
        }

        SetError(CommErrorCodeEnum.ErrorInvalidPortConfig, e.Message);
      }
      catch (ArgumentException e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_SERIAL_COMM)) {
          ErrorLog.WriteLog("SerialConnection.Open(): invalid port name / type {0}", e.Message);
        }

        SetError(CommErrorCodeEnum.ErrorInvalidPortName, e.Message);
      }
      catch (System.IO.IOException e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_SERIAL_COMM)) {
          ErrorLog.WriteLog("SerialConnection.Open(): invalid port state or parameter {0}", e.Message);
        }

        SetError(CommErrorCodeEnum.ErrorInvalidPortState, e.Message);
      }
      catch (UnauthorizedAccessException e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_SERIAL_COMM)) {
          ErrorLog.WriteLog("SerialConnection.Open(): access denied {0}", e.Message);
        }

        SetError(CommErrorCodeEnum.ErrorUnauthorizedAccess, e.Message);
      }
      catch (Exception e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_SERIAL_COMM)) {
          ErrorLog.WriteLog("SerialConnection.Open(): error opening port {0}", e.Message);
        }

        SetError(CommErrorCodeEnum.ErrorOpeningPort, e.Message);
      }

      return false;      
    }

    public override uint GetCommTimeout() {
      return (uint)m_port.ReadTimeout;
    }

    /// <summary>
    /// Changes only ReadTimeout on the port; WriteTimeout keeps the value set when Open last
    /// configured the port.
    /// </summary>
    public override void SetCommTimeout(uint timeout) {
      m_port.ReadTimeout = (int)timeout;
      m_communication_timeout = timeout;
    }

    public override bool IsOpen() {
      return m_port.IsOpen;
    }

    /// <summary>
    /// Failures are recorded as ErrorClosingPort but never thrown, so callers cannot rely on the
    /// port being closed.
    /// </summary>
    public override void Close() {
      try {
        // Closing a port that is not open does nothing, so Close may be called repeatedly.
        if (m_port.IsOpen == true) {
          m_port.Close();
          if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_SERIAL_COMM)) {
            ErrorLog.WriteLog("SerialConnection.Close(): port {0} closed", m_port.PortName);
          }
        }
      }
      catch (Exception e) {
        ErrorLog.WriteLog(
                MethodBase.GetCurrentMethod().DeclaringType + "." +  
                MethodBase.GetCurrentMethod().Name + 
                "(): error closing port {0}", e.Message);
        SetError(CommErrorCodeEnum.ErrorClosingPort, e.Message);
      }

      return; // no more guarantee and in particular not on this low level
    }
   
    public override bool Write(byte[] buffer, uint offset, uint message_size){
      try {
        // Cleared first so a true return leaves NoError.
        ResetError();
        m_port.Write(buffer, (int)offset, (int)message_size);

        return true;
      }
      catch (Exception e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_SERIAL_COMM)) {
          ErrorLog.WriteLog("SerialConnection.Write(): write failed {0}", e.Message);
        }

        SetError(CommErrorCodeEnum.ErrorWritingPort, e.Message);
        return false;
      }
    }

    /// <summary>
    /// Reads exactly to_read bytes with blocking ReadByte calls, advancing the caller's offset
    /// after each byte. A timeout or other failure returns false with offset left past the bytes
    /// already stored: with offset 10 and to_read 4, a timeout after two bytes leaves offset at 12.
    /// </summary>
    public override bool Read(byte[] buffer, uint to_read, ref uint offset) {
      uint idx = 0;

      try {
        ResetError();

        // read the requested number of bytes
        while(idx < to_read) {
          // The caller must size buffer to hold offset + to_read bytes; an overrun ends up as
          // ErrorReadingPort.
          buffer[offset] = (byte)m_port.ReadByte();
          offset++;

          idx++;
        }
      }
      catch (Exception e) {
        if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUG_SERIAL_COMM)) {
          ErrorLog.WriteLog("SerialConnection.Read(): error {0}", e.Message);
        }

        SetError(CommErrorCodeEnum.ErrorReadingPort, e.Message);
        return false;
      }

      return true;
    }

    public override Handshake Handshake {
      get {return m_port.Handshake;}
      set {
        m_port.Handshake = value;

        // Turning handshaking off forces DTR and RTS on; other modes leave both lines as they are.
        if (m_port.Handshake == Handshake.None) {
          m_port.DtrEnable = true;
          m_port.RtsEnable = true;
        }
      }
    }

    /// <summary>
    /// Counts bytes already received by the driver and not yet read, so ReadJunk can drain them
    /// without waiting.
    /// </summary>
    public override uint RxAvail() {
      return (uint)m_port.BytesToRead;
    }
  }
}
