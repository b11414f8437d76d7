namespace Lorlelio.Tools.StringUtils
{
	using System;
	using System.Text;

	/// <summary>
	/// Byte and hex helpers for frames, dumps and licence keys.
	/// </summary>
	public class StringUtility
	{
		private const string HEX_DIGITS = "0123456789ABCDEF";

		/// <summary>
		/// The first len bytes (at most the whole array) as "01 A2 FF", for log lines.
		/// </summary>
		public string HexDump(byte[] data, uint len)
		{
			if (data == null)
				return "";

			int count = (int)Math.Min(len, (uint)data.Length);
			StringBuilder sb = new StringBuilder(count * 3);

			for (int i = 0; i < count; i++)
			{
				if (i > 0)
					sb.Append(' ');
				sb.Append(HEX_DIGITS[data[i] >> 4]).Append(HEX_DIGITS[data[i] & 0x0F]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Two upper-case hex digits per byte, without separators.
		/// </summary>
		public string Byte2Hex(byte[] data)
		{
			if (data == null)
				return "";

			StringBuilder sb = new StringBuilder(data.Length * 2);
			foreach (byte b in data)
			{
				sb.Append(HEX_DIGITS[b >> 4]).Append(HEX_DIGITS[b & 0x0F]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The reverse of Byte2Hex (either case); null for null, an odd length or a non-hex digit.
		/// </summary>
		public byte[] Hex2Byte(string hex_string)
		{
			if (hex_string == null || (hex_string.Length % 2) != 0)
				return null;

			byte[] result = new byte[hex_string.Length / 2];

			for (int i = 0; i < result.Length; i++)
			{
				int high = HexDigitValue(hex_string[2 * i]);
				int low = HexDigitValue(hex_string[2 * i + 1]);

				if (high < 0 || low < 0)
					return null;
				result[i] = (byte)((high << 4) | low);
			}
			return result;
		}

		/// <summary>
		/// Writes s as UTF-16LE into the fixed field dst[index .. index + len): a longer string is cut
		/// at the last whole character that fits, the rest of the field is zero.
		/// </summary>
		public void String2ByteArrayUni(string s, byte[] dst, int index, int len)
		{
			Array.Clear(dst, index, len);

			if (string.IsNullOrEmpty(s))
				return;

			byte[] uni = Encoding.Unicode.GetBytes(s);
			int count = Math.Min(uni.Length, len - (len % 2));

			Buffer.BlockCopy(uni, 0, dst, index, count);
		}

		private static int HexDigitValue(char c)
		{
			if (c >= '0' && c <= '9')
				return c - '0';
			if (c >= 'A' && c <= 'F')
				return c - 'A' + 10;
			if (c >= 'a' && c <= 'f')
				return c - 'a' + 10;
			return -1;
		}
	}
}
