/*
 * A byte-stream link, serial or network, that is opened, written, read and closed, keeping the
 * last error code and detail for callers to inspect. Read takes its offset by ref so the position
 * can carry over between calls while a message is gathered.
 */
using System;
using System.IO.Ports;
using Lorlelio.SmartGraph3.BusinessLayer.Communication.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Communication.Model
{
	public interface IConnection
	{
		Guid LastDevice { get; set; }
		bool IsActive { get; set; }
		string LastErrorDetail { get; }
		CommErrorCodeEnum LastErrorCode { get; }
		ushort CommunicationRetries { get; set; }
		string DestinationAddress { get; set; }
		ushort DestinationPort { get; set; }
		/// <summary>
		/// Handshake is the System.IO.Ports type, so serial flow control is part of the contract
		/// even for network connections.
		/// </summary>
		Handshake Handshake { get; set; }

		bool IsOpen();
		bool Open();
		bool Open(string address, ushort port, uint timeout);
		void Close();
		bool Write(byte[] buffer, uint offset, uint message_size);
		bool Read(byte[] buffer, uint to_read, ref uint offset);
		uint RxAvail();
		uint GetCommTimeout();
		void SetCommTimeout(uint timeout);
        bool ReadJunk(string caller);

		bool IsSerialConnection { get; }
	}
}
