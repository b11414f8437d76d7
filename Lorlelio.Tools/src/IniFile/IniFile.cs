/*
 * Every typed Read method goes through ReadValue (integers by way of ReadInteger) and converts the
 * text with TryParse. Every typed Write method turns its value into text and hands it to
 * WriteValue. ReadValue and WriteValue each load the whole file with ReadLines and find the line
 * with FindSection and FindParam, so nothing is cached between calls and an edit made by another
 * program is seen on the next call. Failures are logged and end as null for reads or false for
 * writes, not as exceptions.
 */
namespace Lorlelio.Tools.IniFile
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using Lorlelio.Tools.Logging;
	using Lorlelio.Tools.StringUtils;

	/// <summary>
	/// A managed INI file: "[section]" lines, "param=value" lines below them, ';' or '#' comments.
	/// Section and parameter names match without regard to case. Every read looks at the file as
	/// it is on disk; a missing file or value (or one that does not parse) gives the default.
	/// Every write rewrites the file (UTF-8), keeping the other lines, and makes file and folder
	/// when they are missing. Numbers are written in the invariant culture.
	/// </summary>
	public class IniFile : IIniFile
	{
		/// <summary>
		/// Static, so every instance shares it, whatever file each one names. ReadLines takes it
		/// again inside WriteValue, which the same thread is allowed to do.
		/// </summary>
		private static readonly object m_file_lock = new object();	///< one writer or reader at a time in this process
		private readonly string m_file_name;

		public IniFile(string file_name)
		{
			m_file_name = file_name;
		}

		#region string
		public bool IniWriteUniString(string section, string param, string value)
		{
			// A null value is stored as an empty value.
			return WriteValue(section, param, value ?? "");
		}

		/// <summary>
		/// An ANSI value holds single-byte characters only: others are written as '?'.
		/// </summary>
		public bool IniWriteAnsiString(string section, string param, string value)
		{
			StringBuilder sb = new StringBuilder(value ?? "");
			for (int i = 0; i < sb.Length; i++)
			{
				// For example "€5" is stored as "?5".
				if (sb[i] > '\u00FF')
					sb[i] = '?';
			}
			return WriteValue(section, param, sb.ToString());
		}

		public string IniReadUniString(string section, string param, string default_val)
		{
			return ReadValue(section, param) ?? default_val;
		}

		public string IniReadAnsiString(string section, string param, string default_val)
		{
			// The file is read as UTF-8 either way, so both string reads give the same text.
			return ReadValue(section, param) ?? default_val;
		}
		#endregion

		#region byte[]
		public bool IniWriteByteArray(string section, string param, byte[] value)
		{
			return WriteValue(section, param, new StringUtility().Byte2Hex(value));
		}

		/// <summary>
		/// null when the value is missing or not hex.
		/// </summary>
		public byte[] IniReadByteArray(string section, string param)
		{
			string value = ReadValue(section, param);
			return value == null ? null : new StringUtility().Hex2Byte(value);
		}
		#endregion

		#region bool
		public bool IniWriteBool(string section, string param, bool value)
		{
			// Stored as 1 or 0.
			return WriteValue(section, param, value ? "1" : "0");
		}

		/// <summary>
		/// Takes 1/0, true/false and yes/no.
		/// </summary>
		public bool IniReadBool(string section, string param, bool default_val)
		{
			string value = ReadValue(section, param);
			if (value == null)
				return default_val;

			// Compared lower-cased, so "TRUE" or "Yes" count; any other text, such as "on", gives
			// the default.
			switch (value.ToLowerInvariant())
			{
				case "1":
				case "true":
				case "yes":
					return true;
				case "0":
				case "false":
				case "no":
					return false;
				default:
					return default_val;
			}
		}
		#endregion

		#region integers
		public bool IniWriteUInt64(string section, string parameter, ulong value)
		{
			return WriteValue(section, parameter, value.ToString(CultureInfo.InvariantCulture));
		}

		public ulong IniReadUInt64(string section, string parameter, ulong default_val)
		{
			ulong value;
			// Decimal text may carry a sign and surrounding blanks. A hex value arrives here
			// already as decimal, e.g. "0x1F" as "31".
			return ulong.TryParse(ReadInteger(section, parameter), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : default_val;
		}

		public bool IniWriteInt64(string section, string parameter, long value)
		{
			return WriteValue(section, parameter, value.ToString(CultureInfo.InvariantCulture));
		}

		public long IniReadInt64(string section, string parameter, long default_val)
		{
			long value;
			return long.TryParse(ReadInteger(section, parameter), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : default_val;
		}

		public bool IniWriteInt32(string section, string parameter, int value)
		{
			return WriteValue(section, parameter, value.ToString(CultureInfo.InvariantCulture));
		}

		public int IniReadInt32(string section, string parameter, int default_val)
		{
			int value;
			return int.TryParse(ReadInteger(section, parameter), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : default_val;
		}

		public bool IniWriteInt16(string section, string parameter, short value)
		{
			return WriteValue(section, parameter, value.ToString(CultureInfo.InvariantCulture));
		}

		public short IniReadInt16(string section, string parameter, short default_val)
		{
			short value;
			return short.TryParse(ReadInteger(section, parameter), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : default_val;
		}

		public bool IniWriteSByte(string section, string parameter, sbyte value)
		{
			return WriteValue(section, parameter, value.ToString(CultureInfo.InvariantCulture));
		}

		public sbyte IniReadSByte(string section, string parameter, sbyte default_val)
		{
			sbyte value;
			return sbyte.TryParse(ReadInteger(section, parameter), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : default_val;
		}

		public bool IniWriteUInt32(string section, string parameter, uint value)
		{
			return WriteValue(section, parameter, value.ToString(CultureInfo.InvariantCulture));
		}

		public uint IniReadUInt32(string section, string parameter, uint default_val)
		{
			uint value;
			return uint.TryParse(ReadInteger(section, parameter), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : default_val;
		}

		public bool IniWriteUInt16(string section, string parameter, ushort value)
		{
			return WriteValue(section, parameter, value.ToString(CultureInfo.InvariantCulture));
		}

		public ushort IniReadUInt16(string section, string parameter, ushort default_val)
		{
			ushort value;
			return ushort.TryParse(ReadInteger(section, parameter), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : default_val;
		}

		public bool IniWriteByte(string section, string parameter, byte value)
		{
			return WriteValue(section, parameter, value.ToString(CultureInfo.InvariantCulture));
		}

		public byte IniReadByte(string section, string parameter, byte default_val)
		{
			byte value;
			// Text outside the type's range gives the default: "300" or "0x1FF" read as a byte
			// returns default_val.
			return byte.TryParse(ReadInteger(section, parameter), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : default_val;
		}
		#endregion

		#region float, double, Guid
		public bool IniWriteSingle(string section, string parameter, float value)
		{
			// The round-trip format "R" keeps every digit, so reading gives back the same value.
			return WriteValue(section, parameter, value.ToString("R", CultureInfo.InvariantCulture));
		}

		public float IniReadSingle(string section, string parameter, float default_value)
		{
			float value;
			string text = ReadValue(section, parameter);
			// NumberStyles.Float accepts exponents, so "1E-05" reads as 0.00001.
			return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : default_value;
		}

		public bool IniWriteDouble(string section, string parameter, double value)
		{
			return WriteValue(section, parameter, value.ToString("R", CultureInfo.InvariantCulture));
		}

		public double IniReadDouble(string section, string parameter, double default_val)
		{
			double value;
			string text = ReadValue(section, parameter);
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : default_val;
		}

		public bool IniWriteGuid(string section, string param, Guid value)
		{
			// "D" writes 32 hex digits in hyphenated groups; the read accepts any format
			// Guid.TryParse knows.
			return WriteValue(section, param, value.ToString("D"));
		}

		public Guid IniReadGuid(string section, string param, Guid default_val)
		{
			Guid value;
			string text = ReadValue(section, param);
			return Guid.TryParse(text, out value) ? value : default_val;
		}
		#endregion

		#region file access
		/// <summary>
		/// A value written as 0x... (hex) is read as hex; the caller's TryParse checks the range.
		/// </summary>
		private string ReadInteger(string section, string param)
		{
			string text = ReadValue(section, param);

			// Hex text yields only values from 0 up to ulong's maximum, so it cannot give a
			// negative number: "0xFFFFFFFF" read as Int32 becomes "4294967295", which is out of
			// range and gives the default. Text that is not valid hex after the prefix, such as
			// "0xZZ", is returned unchanged and then fails the caller's parse.
			if (text != null && text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
			{
				ulong value;
				if (ulong.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
					return value.ToString(CultureInfo.InvariantCulture);
			}
			return text;
		}

		/// <summary>
		/// The value text, trimmed and with surrounding quotes removed; null when file, section or
		/// parameter is missing.
		/// </summary>
		private string ReadValue(string section, string param)
		{
			try
			{
				List<string> lines = ReadLines();
				// A missing section gives -1, which FindParam passes on.
				int line_nr = FindParam(lines, FindSection(lines, section), param);

				if (line_nr < 0)
					return null;

				// Everything after the first '=' is the value, so the line "a=b=c" read as a gives
				// "b=c".
				string value = lines[line_nr].Substring(lines[line_nr].IndexOf('=') + 1).Trim();
				// Quotes are removed only when both ends carry one; a single leading quote stays
				// in the value.
				if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
					value = value.Substring(1, value.Length - 2);
				return value;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("IniFile.ReadValue(): exception reading [{0}] {1} from {2} - {3}", section, param, m_file_name, ex.ToString());
				return null;
			}
		}

		private bool WriteValue(string section, string param, string value)
		{
			try
			{
				// a value with outer blanks is quoted, or the read would trim them
				string line = param + "=" + (value.Trim().Length != value.Length ? "\"" + value + "\"" : value);

				// The read, change and rewrite happen under one lock, so two writes from this
				// process cannot lose each other's change.
				lock (m_file_lock)
				{
					List<string> lines = ReadLines();
					int section_nr = FindSection(lines, section);
					int line_nr = FindParam(lines, section_nr, param);

					if (line_nr >= 0)
					{
						// Only the first matching line of the section is replaced, just as only
						// that one is read.
						lines[line_nr] = line;
					}
					else if (section_nr >= 0)
					{
						// after the last non-blank line of the section
						int insert_at = section_nr + 1;
						// Example: for "[A]", "x=1", "", "[B]" the last non-blank line is x=1, so
						// the new line goes to index 2 and the blank line before [B] stays in
						// place. Comment lines count as non-blank.
						for (int i = section_nr + 1; i < lines.Count && !IsSectionLine(lines[i]); i++)
						{
							if (lines[i].Trim().Length > 0)
								insert_at = i + 1;
						}
						lines.Insert(insert_at, line);
					}
					else
					{
						// A new section is appended at the end, after a blank line unless the file
						// is empty or already ends with one.
						if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0)
							lines.Add("");
						lines.Add("[" + section + "]");
						lines.Add(line);
					}

					// GetFullPath resolves a relative file name against the current directory, so
					// the folder can be found and created.
					string dir_name = Path.GetDirectoryName(Path.GetFullPath(m_file_name));
					if (!Directory.Exists(dir_name))
						Directory.CreateDirectory(dir_name);
					// UTF-8 without a byte order mark.
					File.WriteAllLines(m_file_name, lines.ToArray(), new UTF8Encoding(false));
				}
				return true;
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("IniFile.WriteValue(): exception writing [{0}] {1} to {2} - {3}", section, param, m_file_name, ex.ToString());
				return false;
			}
		}

		private List<string> ReadLines()
		{
			lock (m_file_lock)
			{
				// A missing file reads as no lines: reads give null and the first write creates
				// the file from scratch.
				if (!File.Exists(m_file_name))
					return new List<string>();
				return new List<string>(File.ReadAllLines(m_file_name, Encoding.UTF8));
			}
		}

		private static bool IsSectionLine(string line)
		{
			string trimmed = line.Trim();
			return trimmed.StartsWith("[") && trimmed.EndsWith("]");
		}

		private static int FindSection(List<string> lines, string section)
		{
			for (int i = 0; i < lines.Count; i++)
			{
				if (IsSectionLine(lines[i]))
				{
					string name = lines[i].Trim();
					// The name between the brackets is trimmed, so "[ Main ]" matches "main". Only
					// the first section of that name is used.
					if (string.Equals(name.Substring(1, name.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
						return i;
				}
			}
			return -1;
		}

		private static int FindParam(List<string> lines, int section_nr, string param)
		{
			if (section_nr < 0)
				return -1;

			// The scan ends at the next section line. Lines without '=', lines whose first
			// character is '=', and ';' or '#' comments are skipped.
			for (int i = section_nr + 1; i < lines.Count && !IsSectionLine(lines[i]); i++)
			{
				string trimmed = lines[i].TrimStart();
				int pos = lines[i].IndexOf('=');

				if (pos <= 0 || trimmed.StartsWith(";") || trimmed.StartsWith("#"))
					continue;
				if (string.Equals(lines[i].Substring(0, pos).Trim(), param, StringComparison.OrdinalIgnoreCase))
					return i;
			}
			return -1;
		}
		#endregion
	}
}
