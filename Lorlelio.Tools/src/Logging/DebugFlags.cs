/*
 * Defines a 64-bit set of logging categories, one bit per category, so that a single ulong mask
 * can switch on any mix of them. A caller combines members with | and tests one with & or HasFlag;
 * for example, DebugSerial | DebugIP gives 0x440. The second group of members adds no bits of its
 * own. Each one names an existing flag, so enabling a category also enables every alias that
 * points at it.
 */
namespace Lorlelio.Tools.Logging
{

	using System;

	/// <summary>
	/// With Flags, ToString shows a combined mask as a comma-separated list of member names instead
	/// of a bare number.
	/// </summary>
	[System.FlagsAttribute]
	public enum DebugFlags:ulong
	{
		/// <summary>
		/// Each member is a distinct power of two, and no member uses the value 0x2, so no name
		/// matches that bit.
		/// </summary>
		DebugMsg                 = (ulong)0x0000000000000001,
		DebugDeviceAccess        = (ulong)0x0000000000000004,
		DebugTimeInterval        = (ulong)0x0000000000000008,
		DebugTrans               = (ulong)0x0000000000000010,
		DebugDataStore           = (ulong)0x0000000000000020,
		DebugSerial              = (ulong)0x0000000000000040,
		DebugUSB                 = (ulong)0x0000000000000080,
		DebugUSBL2               = (ulong)0x0000000000000100,
		DebugUSBL3               = (ulong)0x0000000000000200,
		DebugIP                  = (ulong)0x0000000000000400,
		DebugDeviceIOL1          = (ulong)0x0000000000000800,
		DebugDeviceIOL2          = (ulong)0x0000000000001000,
		DebugGUI                 = (ulong)0x0000000000002000,
		DebugDeviceManager       = (ulong)0x0000000000004000,
		DebugProtocol            = (ulong)0x0000000000008000,
		DebugProtocolFile        = (ulong)0x0000000000010000,
		DebugSigFileManager      = (ulong)0x0000000000020000,
		DebugGuiVisChangeEvt     = (ulong)0x0000000000040000,
		DebugGuiRender			 = (ulong)0x0000000000080000,
		DebugNewDataEvent		 = (ulong)0x0000000000100000,
		DebugSigAndEnc			 = (ulong)0x0000000000200000,
		DebugDeviceStatusChange	 = (ulong)0x0000000000400000,
		DebugAutoUpdate			 = (ulong)0x0000000000800000,
		DebugDataStorePerf		 = (ulong)0x0000000001000000,
		DebugUndoRedo			 = (ulong)0x0000000002000000,
		DebugYAxis				 = (ulong)0x0000000004000000,
		DebugDataStoreLocking	 = (ulong)0x0000000008000000,
		DebugDeviceManagerLocking= (ulong)0x0000000010000000,
		DebugUDPServerLocking	 = (ulong)0x0000000020000000,
		DebugUDPServer			 = (ulong)0x0000000040000000,
		DebugUDPDeviceList		 = (ulong)0x0000000080000000,
		/// <summary>
		/// From this member on, the values need more than 32 bits, which is why the underlying type
		/// is ulong; converting a mask to int or uint drops these flags.
		/// </summary>
		DebugUSBDeviceListLocking= (ulong)0x0000000100000000,
		DebugUSBServerLocking	 = (ulong)0x0000000200000000,
		DebugThreadedDialog      = (ulong)0x0000000400000000,
		DebugIPC				 = (ulong)0x0000000800000000,
		DebugIPCLocking			 = (ulong)0x0000001000000000,
		DebugAutoPoll			 = (ulong)0x0000002000000000,
		DebugIPCL1				 = (ulong)0x0000004000000000,
		DebugIPCL2				 = (ulong)0x0000008000000000,
		DebugPrinting			 = (ulong)0x0000010000000000,

		// Names the callers use for the categories above: each one points at the flag that means
		// the same, so it adds no bit of its own.
		// 001 Communication
		DEVICE_MSG                         = DebugDeviceIOL1,
		DEBUG_COMM_CONNECTION              = DebugDeviceIOL1,
		DEBUGFLAG_COMM                     = DebugSerial,
		DEBUG_SERIAL_COMM                  = DebugSerial,
		DEBUG_TCPIP_COMM                   = DebugIP,
		// general trace detail
		Detail                             = DebugMsg,
		// 003 BusinessLayer
		F_CommandProcessor                 = DebugDeviceIOL2,
		REPORT_CS_LOCK                     = DebugUDPServerLocking,
		// 005 IPCLayer, 006 Service
		IPC                                = DebugIPC,
		/// <summary>
		/// EVENTS, SERVICE_COMMUNICATION and DEBUG_ENABLE_EVENT_LOGGING share the IPC bit
		/// 0x800000000, so enabling any one of them enables all four, and a mask cannot tell them
		/// apart.
		/// </summary>
		EVENTS                             = DebugIPC,
		SERVICE_COMMUNICATION              = DebugIPC,
		DEBUG_ENABLE_EVENT_LOGGING         = DebugIPC,
		Low                                = DebugIPCL1,
		RemotingInternal                   = DebugIPCL2,
		SpecialIPCDebug                    = DebugIPCL1,
		DEBUG_ENABLE_LOGGING_LOCKING       = DebugIPCLocking,
		DEBUG_ENABLE_LOGGING_LOCK_REQUESTS = DebugIPCLocking,
		// 009 GUI
		PrintHighlevel                     = DebugPrinting,
		XML                                = DebugAutoUpdate
	}
}
