/*
 * Stores and checks the user's error-report consent as a DWORD of 1 or 0 under the current user's
 * registry key. HasValue tests only whether a value exists, not what it is.
 */
using Microsoft.Win32;

namespace FileJugglerCore.ExceptionReporting
{
    /// <summary>Whether the user agreed to send error reports, kept in the user's registry.</summary>
    public class ExceptionReportingConsentRegistrySetting
    {
        private const string KeyName = @"Software\FileJuggler";
        private const string ValueName = "ExceptionReportingConsent";

        public bool HasValue()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyName))
            {
                // OpenSubKey returns null when the key is absent, so a missing key and a missing
                // value both give false.
                return key?.GetValue(ValueName) != null;
            }
        }

        public void SetValue(bool consent)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                key.SetValue(ValueName, consent ? 1 : 0, RegistryValueKind.DWord);
            }
        }
    }
}
