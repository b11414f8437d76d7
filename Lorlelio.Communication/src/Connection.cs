using System;
using System.IO.Ports;
using Lorlelio.Tools.Logging;
using System.Reflection;
using Lorlelio.Tools.StringUtils;

namespace Lorlelio.Communication
{
    /// <summary>
    /// Abstract base class for all connection oriented communication services 
    /// suchs as UART or TCP/IP. The class defines the basic methods to access
    /// the interface.
    /// </summary>
    public abstract class Connection
    {
        /// <summary>
        /// Stays Guid.Empty until a caller sets LastDevice.
        /// </summary>
        private System.Guid m_last_device = System.Guid.Empty;
        private bool m_is_active = false;
        /// <summary>
        /// Default retry count. This class only stores it, and any retrying is left to derived
        /// connections.
        /// </summary>
        private ushort m_communication_retries = 5;

        /// <summary>
        /// Gets and sets the last device used to open a connecion. For example a
        /// COM port or a USB port.
        /// </summary>
		public System.Guid LastDevice
		{
			get
			{ 
				return m_last_device;
			}
			set 
			{
				m_last_device = value;
			}
		}

        /// <summary>
        /// Gets and sets the state of the connection.
        /// </summary>
		public bool IsActive
		{
			get
			{ 
				return m_is_active;
			}
			set 
			{
				m_is_active = value;
			}
		}

        /// <summary>
        /// Represents the error detail information of the connection.
        /// </summary>
        protected string m_last_error_detail;

        /// <summary>
        /// Represents the error code of the connection.
        /// </summary>
        protected CommErrorCode m_last_error_code;

        /// <summary>
        /// Represents the communication timeout of the connection.
        /// </summary>
        protected uint m_communication_timeout = 2000;

        private string m_dest_address;
        private ushort m_dest_port;

        /// <summary>
        /// Connection constructor. Initialize all members to a known start state.
        /// </summary>
        protected Connection()
        {
            // Starts as an empty string rather than null. Port 0 means no port was given.
            m_dest_address = "";
            m_dest_port = 0; 
        }

        /// <summary>
        /// Connection constructor. Initialize all members to a known start state.
        /// </summary>
        /// <param name="address">The destination address.</param>
        /// <param name="timeout">The communications timeout.</param>
        protected Connection(string address, uint timeout)
        {
            m_dest_address = address;
            m_dest_port = 0;
            // Timeout in milliseconds, as used by GetCommTimeout and SetCommTimeout. The default
            // constructor keeps 2000.
            this.m_communication_timeout = timeout;
        }

        /// <summary>
        /// Connection constructor. Initialize all members to a known start state.
        /// </summary>
        /// <param name="address">The destination address.</param>
        /// <param name="port">The destination port.</param>
        /// <param name="timeout">The communications timeout.</param>
        protected Connection(string address, ushort port, uint timeout)
        {
            m_dest_address = address;
            m_dest_port = port;
            this.m_communication_timeout = timeout;
        }

        /// <summary>
        /// Gets the error detail information.
        /// </summary>
        public string LastErrorDetail
        {
            get
            {
                // Null until SetError or ResetError has run. ResetError sets it to an empty
                // string.
                return m_last_error_detail;
            }
        }

        /// <summary>
        /// Gets the communication errorcode.
        /// </summary>
        public CommErrorCode LastErrorCode
        {
            get
            {
                // Holds the default enum value until SetError or ResetError runs.
                return m_last_error_code;
            }
        }

        /// <summary>
        /// Set the error code and error detail information.
        /// </summary>
        /// <param name="error_code">The ErrorCode</param>
        /// <param name="error_detail">The Error detail string.</param>
        protected void SetError(CommErrorCode error_code, string error_detail)
        {
            this.m_last_error_code = error_code;
            this.m_last_error_detail = error_detail;
        }

        /// <summary>
        /// Reset the error code and error detail information.
        /// </summary>
        protected void ResetError()
        {
            // Clears both code and detail together, so they never describe different errors.
            this.m_last_error_code = CommErrorCode.NoError;
            this.m_last_error_detail = "";
        }

        /// <summary>
        /// Gets and Sets the number of communications retries.
        /// </summary>
        public ushort CommunicationRetries
		{
			get
			{ 
				return m_communication_retries;
			}
			set 
			{
				m_communication_retries = value;
			}
		}

        /// <summary>
        /// Gets and Sets the destination address stirng..
        /// </summary>
        public string DestinationAddress
        {
            get
            {
                return m_dest_address;
            }
            set
            {
                m_dest_address = value;
            }
        }

        /// <summary>
        /// Gets andSets the destination port.
        /// </summary>
        public ushort DestinationPort
        {
            get
            {
                return m_dest_port;
            }
            set
            {
                m_dest_port = value;
            }
        }

        /// <summary>
        /// Abstract method to get the state of the connection. This method must
        /// be implemented in the derived class.
        /// </summary>
        /// <returns></returns>
        public abstract bool IsOpen();

        /// <summary>
        /// Sets the address, port and timeout attribute and calls the Open() method.
        /// </summary>
        /// <param name="address">The destination address.</param>
        /// <param name="port">The destination port.</param>
        /// <param name="timeout">The communications timeout.</param>
        /// <returns>'True' on success, 'false' on Error.</returns>
        public bool Open(string address, ushort port, uint timeout)
        {
            // The fields are set before Open() runs, so the derived Open sees the new address,
            // port and timeout. Only the field changes here, and SetCommTimeout is not called.
            this.m_dest_address = address;
            this.m_dest_port = port;
            this.m_communication_timeout = timeout;
            return this.Open();
        }

        /// <summary>
        /// Gets and Sets the serial handshake protocol used with the connection.
        /// </summary>
        public virtual Handshake Handshake
        {
            get
            {
                return m_handshake;
            }
            set
            {
                m_handshake = value;
            }
        }
        /// <summary>
        /// Starts as Handshake.None, the zero value of the enum. The property is virtual so a
        /// serial connection can apply the value to its port.
        /// </summary>
        private Handshake m_handshake;

        /// <summary>
        /// Abstract method to open the connection. This method must be implemented
        /// in the derived class.
        /// </summary>
        /// <returns></returns>
        public abstract bool Open();

        /// <summary>
        /// Abstract method to close the connection. This method must be implemented
        /// in the derived class. 
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Abstract method to write data to the connection. This method must 
        /// be implemented in the derived class. 
        /// </summary>
        /// <param name="buffer">Data which is sent</param> 
        /// <param name="offset">Offset within data; depends on the connection type</param> 
        /// <param name="message_size">Length of data which is to send</param> 
        /// <returns></returns>
        public abstract bool Write(byte[] buffer, uint offset, uint message_size);

        /// <summary>
        /// Abstract method to read data from the connection. This method must 
        /// be implemented in the derived class. 
        /// </summary>
        /// <param name="buffer">Data which is sent</param> 
        /// <param name="to_read">Length of data which is to read</param> 
        /// <param name="offset">Offset within data; depends on the connection type</param> 
        /// <returns></returns>
        public abstract bool Read(byte[] buffer, uint to_read, ref uint offset);

        /// <summary>
        /// Abstract method to read the number of available receive bytes. This method must 
        /// be implemented in the derived class. 
        /// </summary>
        /// <returns>Available receive bytes</returns>
        public abstract uint RxAvail();

        /// <summary>
        /// Abstract method to read the actual communication timeout. This method must 
        /// be implemented in the derived class. 
        /// </summary>
        /// <returns>Actual communication timeout in ms.</returns>
        public abstract uint GetCommTimeout();

        /// <summary>
        /// Abstract method to set the communication timeout. This method must 
        /// be implemented in the derived class. 
        /// </summary>
        /// <param name="timeout">New timeout in ms.</param>
        public abstract void SetCommTimeout(uint timeout);

        /// <summary>
        /// Method to read all the available data from the read buffer.
        /// </summary>
        /// <param name="caller"></param>
        /// <returns></returns>
        public bool ReadJunk(string caller)
        {
            // Drains input until RxAvail reports nothing. Data that arrives during the loop is
            // drained too, so the method does not return while input keeps arriving.
            uint rx_avail = 0;
            uint offset = 0;
            byte[] rx_buffer;
            StringUtility strUtil = new StringUtility();

            do
            {
                rx_avail = this.RxAvail();
                if (rx_avail > 0)
                {
                    // Ten spare bytes beyond the reported count, but only rx_avail bytes are
                    // requested from Read.
                    rx_buffer = new byte[rx_avail + 10];
                    // Each read starts at the beginning of a fresh buffer.
                    offset = 0;
                    this.Read(rx_buffer, rx_avail, ref offset);
                    // The hex dump is built only when DEVICE_MSG debugging is active, which avoids
                    // its cost otherwise.
                    if (ErrorLog.IsDebugLevelActive(DebugFlags.DEVICE_MSG))
                    {
                        ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): read {1} Byte - {2}",
                            caller, rx_avail, strUtil.HexDump(rx_buffer, (ushort)rx_avail));
                    }
                }
            }
            while (rx_avail > 0);
            // Always returns true, whatever Read reported.
            return true;
        }
    }
}
