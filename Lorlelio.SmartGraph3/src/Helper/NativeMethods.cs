/*
 * Wraps the Windows shell function that splits a command line into arguments by Windows quoting
 * rules, copies each argument into a managed string array and frees the native array afterwards.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

namespace Lorlelio.SmartGraph3.Helper
{
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        static extern IntPtr _LocalFree(IntPtr hMem);

        /// <summary>
        /// Reads numArgs pointers from the returned block, each one pointer-size bytes after the
        /// last, e.g. in a 64-bit process argument 2 is at offset 16.
        /// </summary>
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;

                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }

                var result = new string[numArgs];
                for (int number = 0; number < numArgs; number++)
                {
                    var singleArgPtr = Marshal.ReadIntPtr(
                      argv, number * Marshal.SizeOf(typeof(IntPtr)));
                    result[number] = Marshal.PtrToStringUni(singleArgPtr);
                }

                return result;
            }
            finally
            {
                // Runs on every path, so the native block is freed even when reading an argument
                // throws.
                _LocalFree(argv);
            }
        }
    }
}
