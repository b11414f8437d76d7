using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation
{
	/// <summary>
	/// Control characters of the binary frame protocol (see BinaryFrame).
	/// </summary>
	[Serializable]
	public enum ProtocolChars : byte
	{
		/// <summary>Start of every frame (byte 0).</summary>
		SOH = 0x01
	}
}
