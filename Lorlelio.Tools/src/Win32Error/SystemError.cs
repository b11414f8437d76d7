namespace Lorlelio.Tools.Win32Error
{
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;

	public static class SystemError
	{
		/// <summary>
		/// The last Win32 error of this thread (from a P/Invoke with SetLastError) as "code: text".
		/// </summary>
		public static string LastError2String()
		{
			int error_code = Marshal.GetLastWin32Error();
			return string.Format("{0}: {1}", error_code, new Win32Exception(error_code).Message);
		}
	}
}
