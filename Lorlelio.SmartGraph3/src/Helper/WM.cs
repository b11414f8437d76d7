namespace Lorlelio.SmartGraph3.Helper
{
	/// <summary>
	/// Windows message numbers, as NativeMethods.MessageHandler receives them.
	/// </summary>
	public enum WM : uint
	{
		COPYDATA = 0x004A
	}
}
