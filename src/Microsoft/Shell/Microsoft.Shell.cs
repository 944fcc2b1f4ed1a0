/*
 * Splits a command-line string into arguments using the shell's own parsing rules. Each native
 * wide string is copied into a managed array, and the native block is released in the finally
 * clause.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

namespace Microsoft.Shell
{
    [SuppressUnmanagedCodeSecurity]
    static class NativeMethods
    {
        #region Methods

        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern IntPtr _CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] String cmdLine, out Int32 numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        static extern IntPtr _LocalFree(IntPtr hMem);

        public static String[] CommandLineToArgvW(String cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArgs = 0;

                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                // A zero pointer means the call failed, and that is reported as a Win32Exception.
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }
                var result = new String[numArgs];

                for (int i = 0; i < numArgs; ++i)
                {
                    // Element i of the native array is a pointer at offset i times the pointer
                    // size. For example, the third argument is read at 2 × 8 = 16 bytes in a
                    // 64-bit process.
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            }
            finally
            {
                _LocalFree(argv);
            }
        }

        #endregion

        /// <summary>
        /// Signature for window-message hooks that return a result and report through handled
        /// whether they consumed the message.
        /// </summary>
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}
