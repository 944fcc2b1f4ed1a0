/*
 * Adds, checks and removes a per-user Run registry entry that launches the program with a
 * minimized argument at logon.
 */
using System;
using System.Reflection;
using Microsoft.Win32;

namespace FileJuggler
{
    public static class AutoStart
    {
        /// <summary>
        /// The stored value is the executable path plus " minimized". IsAutoStartEnabled compares
        /// against this exact text, so an entry pointing at another path reads as disabled.
        /// </summary>
        private static readonly string AssemblyLocation = Assembly.GetExecutingAssembly().Location + " minimized";
        private const string RunLocation = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string KeyName = "FileJuggler2";

        public static void SetAutoStart()
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RunLocation))
            {
                rk?.SetValue(KeyName, AssemblyLocation);
            }
        }

        public static bool IsAutoStartEnabled()
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RunLocation))
            {
                var startLocation = (String)rk?.GetValue(KeyName);
                if (startLocation == null)
                {
                    return false;
                }

                return startLocation == AssemblyLocation;
            }
        }

        public static void UnSetAutoStart()
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RunLocation))
            {
                rk?.DeleteValue(KeyName);
            }
        }

    }
}
