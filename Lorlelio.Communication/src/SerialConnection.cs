/*
 * Drives one serial port behind the Connection base class. Open configures the port at 19200 baud,
 * 8 data bits, no parity and one stop bit before opening it, and Write, Read and Close then act on
 * that same SerialPort instance. Open, Close, Write and Read catch exceptions and record them with
 * SetError and a CommErrorCode. Open, Write and Read also return false on failure and call
 * ResetError on their success paths. The stored timeout is applied to both reads and writes at
 * Open, while SetCommTimeout later changes only the read timeout.
 */
using System;
using System.Reflection;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;

using Lorlelio.Tools.Logging;

namespace Lorlelio.Communication
{
    public class SerialConnection : Connection
    {
        /// <summary>
        /// A single SerialPort instance serves every call made on this connection.
        /// </summary>
        private readonly SerialPort m_port = new SerialPort();

        public SerialConnection(String port_name, uint timeout) : base(port_name, timeout)
        {
        }

        public override bool Open()
        {
            try
            {
                // An already open port keeps its current settings, and the call counts as a
                // success after ReadJunk and clearing the error.
                if (m_port.IsOpen)
                {
                    ErrorLog.WriteLog("" + MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): port already expand !");
                    ReadJunk("SerialConnection.Open()");
                    ResetError();
                    return true;
                }
                // The port name comes from DestinationAddress and the timeouts from
                // m_communication_timeout, both inherited from the base class.
                m_port.PortName = DestinationAddress;
                m_port.BaudRate = 19200;
                m_port.Parity = Parity.None;
                m_port.DataBits = 8;
                m_port.StopBits = StopBits.One;
                m_port.Handshake = Handshake.RequestToSend;
                // SerialPort timeouts are in milliseconds. A Read that gets fewer bytes than asked
                // fails once this interval passes.
                m_port.ReadTimeout = (int)m_communication_timeout;
                m_port.WriteTimeout = (int)m_communication_timeout;
                m_port.DiscardNull = false;
                m_port.RtsEnable = true;
                m_port.DtrEnable = true;

                m_port.Open();
                ReadJunk("SerialConnection.Open()");
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUGFLAG_COMM))
                    ErrorLog.WriteLog("SerialConnection.Open(): port {0} opened OK", m_port.PortName);
                ResetError();
                return true;
            }
            catch (InvalidOperationException op_ex)
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUGFLAG_COMM))
                    ErrorLog.WriteLog("SerialConnection.Open(): port in use {0}", op_ex.Message);
                SetError(CommErrorCode.ErrorConnectionInUse, op_ex.Message);
            }
            catch (ArgumentOutOfRangeException ar_ra_ex)
            {
                // Caught ahead of ArgumentException, which it derives from, so out-of-range
                // settings map to ErrorInvalidPortConfig rather than ErrorInvalidPortName.
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUGFLAG_COMM))
                    ErrorLog.WriteLog("SerialConnection.Open(): invalid port configuration {0}", ar_ra_ex.Message);
                SetError(CommErrorCode.ErrorInvalidPortConfig, ar_ra_ex.Message);
            }
            catch (ArgumentException ar_ex)
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUGFLAG_COMM))
                    ErrorLog.WriteLog("SerialConnection.Open(): invalid port name / type {0}", ar_ex.Message);
                SetError(CommErrorCode.ErrorInvalidPortName, ar_ex.Message);
            }
            catch (IOException io_ex)
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUGFLAG_COMM))
                    ErrorLog.WriteLog("SerialConnection.Open(): invalid port state or parameter {0}", io_ex.Message);
                SetError(CommErrorCode.ErrorInvalidPortState, io_ex.Message);
            }
            catch (UnauthorizedAccessException ua_ex)
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUGFLAG_COMM))
                    ErrorLog.WriteLog("SerialConnection.Open(): access denied {0}", ua_ex.Message);
                SetError(CommErrorCode.ErrorUnauthorizedAccess, ua_ex.Message);
            }
            catch (Exception ex)
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUGFLAG_COMM))
                    ErrorLog.WriteLog("SerialConnection.Open(): error opening port {0}", ex.Message);
                SetError(CommErrorCode.ErrorOpeningPort, ex.Message);
            } 
 
            // Reached only after a catch, with the matching error code already set.
            return false;       // In case of error...
        }

        public override uint GetCommTimeout()
        {
            // Reports the port's read timeout; the write timeout is not consulted.
            return (uint)m_port.ReadTimeout;
        }

        public override void SetCommTimeout(uint timeout)
        {
            // Only ReadTimeout changes on the live port; the stored value feeds both timeouts at
            // the next Open that configures the port.
            m_port.ReadTimeout = (int)timeout;
            m_communication_timeout = timeout;
        }

        public override bool IsOpen()
        {
            return m_port.IsOpen;
        }

        public override void Close()
        {
            try
            {
                // Closing an already closed port does nothing, so Close may be called repeatedly.
                if (m_port.IsOpen)
                {
                    m_port.Close();
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUGFLAG_COMM))
                        ErrorLog.WriteLog("SerialConnection.Close(): port {0} closed", m_port.PortName);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLog("" + MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): error closing port {0}", ex.Message);
                // There is no return value, so a failed close is visible only through the recorded
                // ErrorClosingPort.
                SetError(CommErrorCode.ErrorClosingPort, ex.Message);
            }
        }

        public override bool Write(byte[] buffer, uint offset, uint message_size)
        {
            try
            {
                // Cleared first so a successful write leaves no earlier error behind.
                ResetError();
                // Writes message_size bytes starting at buffer[offset] and may block up to the
                // write timeout.
                m_port.Write(buffer, (int)offset, (int)message_size);
                return true;
            }
            catch (Exception ex)
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUGFLAG_COMM))
                    ErrorLog.WriteLog("SerialConnection.Write(): write failed {0}", ex.Message);
                SetError(CommErrorCode.ErrorWritingPort, ex.Message);
            }

            return false;
        }

        public override bool Read(byte[] buffer, uint to_read, ref uint offset)
        {
            uint index = 0;

            try
            {
                ResetError();
                // Loop to read the required number of characters.
                for (; index < to_read; ++index)
                {
                    // Offset advances per byte and is passed by ref, so the caller sees how far a
                    // failed read got: offset 10 and to_read 4 with a timeout after two bytes
                    // leaves offset 12 and returns false.
                    buffer[offset] = (byte)m_port.ReadByte();
                    ++offset;
                }
            }
            catch (Exception ex)
            {
                if (ErrorLog.IsDebugLevelActive(DebugFlags.DEBUGFLAG_COMM))
                    ErrorLog.WriteLog("SerialConnection.Read(): error {0}", ex.Message);
                SetError(CommErrorCode.ErrorReadingPort, ex.Message);
                return false;
            }

            // True means exactly to_read bytes were stored; to_read 0 returns true without
            // touching the port.
            return true;
        }

        public override System.IO.Ports.Handshake Handshake
        {
            get
            {
                return m_port.Handshake;
            }

            set
            {
                m_port.Handshake = value;
                // Turning handshaking off forces DTR and RTS on; other modes leave both lines as
                // they were.
                if (m_port.Handshake == Handshake.None)
                {
                    m_port.DtrEnable = true;
                    m_port.RtsEnable = true;
                }
            }
        }

        public override uint RxAvail()
        {
            // Counts bytes already in the receive buffer, which Read can take without waiting.
            return (uint)m_port.BytesToRead;
        }
    }
}
