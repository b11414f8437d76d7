namespace Lorlelio.Tools.IniFile
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Typed settings contract: every value type has its own write and read pair, and every write
	/// returns a bool.
	/// </summary>
	public interface IIniFile
	{
		#region string
		/// <summary>
		/// Strings have separate Uni and Ansi pairs; nothing here converts between them, so read a
		/// value with the pair that wrote it.
		/// </summary>
		bool IniWriteUniString(string section, string param, string value);
		bool IniWriteAnsiString(string section, string param, string value);

		/// <summary>
		/// Every reader except IniReadByteArray takes a default of exactly its result type, so
		/// IniReadInt16 takes a short.
		/// </summary>
		string IniReadUniString(string section, string param, string default_val);
		string IniReadAnsiString(string section, string param, string default_val);

		#endregion

		#region byte[]
		bool IniWriteByteArray(string section, string param, byte[] value);
		/// <summary>
		/// This is the only reader without a default parameter, so a missing entry cannot fall back
		/// to a caller-supplied value here.
		/// </summary>
		byte[] IniReadByteArray(string section, string param);
		#endregion

		///////////////////////////////////////////////////////////////////////////////
		// bool

		/// <summary>
		/// Writes a bool into the ini file.
		/// </summary>
		bool IniWriteBool(string section, string param, bool value);

		/// <summary>
		/// Reads a bool from the ini file.
		/// </summary>
		bool IniReadBool(string section, string param, bool default_val);

		///////////////////////////////////////////////////////////////////////////////
		// signed integers

		bool IniWriteUInt64(string section, string parameter, ulong value);
		ulong IniReadUInt64(string section, string parameter, ulong default_val);

		bool IniWriteInt64(string section, string parameter, long value);
		long IniReadInt64(string section, string parameter, long default_val);

		/// <summary>
		/// The interface does no width conversion, so a value written with one integer pair should
		/// be read back with the matching pair.
		/// </summary>
		bool IniWriteInt32(string section, string parameter, int value);
		int IniReadInt32(string section, string parameter, int default_val);

		bool IniWriteInt16(string section, string parameter, short value);
		short IniReadInt16(string section, string parameter, short default_val);

		bool IniWriteSByte(string section, string parameter, sbyte value);
		sbyte IniReadSByte(string section, string parameter, sbyte default_val);

		///////////////////////////////////////////////////////////////////////////////
		// unsigned integers

		bool IniWriteUInt32(string section, string parameter, uint value);
		uint IniReadUInt32(string section, string parameter, uint default_val);

		bool IniWriteUInt16(string section, string parameter, ushort value);
		ushort IniReadUInt16(string section, string parameter, ushort default_val);

		bool IniWriteByte(string section, string parameter, byte value);
		byte IniReadByte(string section, string parameter, byte default_val);

		///////////////////////////////////////////////////////////////////////////////
		// float

		/// <summary>
		/// Writes a float into the ini file.
		/// </summary>
		bool IniWriteSingle(string section, string parameter, float value);

		/// <summary>
		/// Reads a float from the ini file.
		/// </summary>
		float IniReadSingle(string section, string parameter, float default_value);

		///////////////////////////////////////////////////////////////////////////////
		// double

		/// <summary>
		/// Writes a double into the ini file.
		/// </summary>
		bool IniWriteDouble(string section, string parameter, double value);

		/// <summary>
		/// Reads a double from the ini file.
		/// </summary>
		double IniReadDouble(string section, string parameter, double default_val);

		/// <summary>
		/// Write Guid into the INI file
		/// </summary>
		bool IniWriteGuid(string section, string param, System.Guid value);
		/// <summary>
		/// Read Guid from INI file
		/// </summary>
		System.Guid IniReadGuid(string section, string param, System.Guid default_val); 
	}
}
