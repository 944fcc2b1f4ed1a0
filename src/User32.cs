/*
 * Declares the user32 call used to free icon handles returned by the shell.
 */
using System;
using System.Runtime.InteropServices;

namespace FileJuggler
{
    public class User32
    {
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);

    }
}
