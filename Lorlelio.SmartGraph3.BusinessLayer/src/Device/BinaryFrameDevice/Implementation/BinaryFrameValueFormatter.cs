using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.BinaryFrameDevice.Implementation
{
	/// <summary>
	/// Writes and reads a measured or configured value in the width its device data type gives
	/// (the codes the L2P devices use): 0 = Int32, 1 and 21 = Single, 22 = Double. Other codes
	/// (23/255 = string) carry no number, so they are refused.
	/// </summary>
	public class BinaryFrameValueFormatter
	{
		/// <summary>Number of bytes a value of data_type takes, 0 for a data type without a number.</summary>
		public int ValueSize(byte data_type)
		{
			switch (data_type)
			{
				case 0:
				case 1:
				case 21:
					return 4;
				case 22:
					return 8;
			}
			return 0;
		}

		/// <summary>Writes v at index (little endian) and moves index on; false when the type is unknown or buf is too short.</summary>
		public bool WriteValue(byte data_type, byte[] buf, ref int index, double v)
		{
			int size = ValueSize(data_type);
			if (size == 0 || buf == null || index < 0 || index + size > buf.Length)
			{
				return false;
			}
			byte[] bytes;
			switch (data_type)
			{
				case 0:
					if (v > int.MaxValue || v < int.MinValue || double.IsNaN(v))
					{
						return false;
					}
					bytes = BitConverter.GetBytes((int)Math.Round(v));
					break;
				case 22:
					bytes = BitConverter.GetBytes(v);
					break;
				default:
					bytes = BitConverter.GetBytes((float)v);
					break;
			}
			Buffer.BlockCopy(bytes, 0, buf, index, size);
			index += size;
			return true;
		}

		/// <summary>Reads a value written by WriteValue; false when the type is unknown or buf is too short.</summary>
		public bool ReadValue(byte data_type, byte[] buf, ref int index, out double v)
		{
			v = 0;
			int size = ValueSize(data_type);
			if (size == 0 || buf == null || index < 0 || index + size > buf.Length)
			{
				return false;
			}
			switch (data_type)
			{
				case 0:
					v = BitConverter.ToInt32(buf, index);
					break;
				case 22:
					v = BitConverter.ToDouble(buf, index);
					break;
				default:
					v = BitConverter.ToSingle(buf, index);
					break;
			}
			index += size;
			return true;
		}
	}
}
