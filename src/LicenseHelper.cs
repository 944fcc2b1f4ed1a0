/*
 * Holds the licence and trial state for one run of the program. No licence key is kept here: the
 * program is unlicensed and runs as a trial. The trial is counted in days from the first start,
 * whose date is stored in the user's registry (not in the configuration folder, so that pointing the
 * configuration elsewhere does not start a new trial) on the run that starts the trial; that run
 * reports TrialStartedNow. The two flags record which trial windows this run has already shown.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace FileJuggler
{
    public class LicenseHelper
    {
        private const string KeyName = @"Software\FileJuggler";
        private const string FirstStartValueName = "FirstStart";
        private readonly DateTime firstStart;

        public LicenseHelper()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                if (DateTime.TryParseExact(key.GetValue(FirstStartValueName) as string, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out firstStart))
                {
                    return;
                }

                firstStart = DateTime.Today;
                key.SetValue(FirstStartValueName, firstStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                TrialStartedNow = true;
            }
        }

        public bool IsLicensed { get; }

        public string UserData { get; }

        /// <summary>
        /// The day of the trial, counting the first start's day as day 1.
        /// </summary>
        public int CurrentTrialDays
        {
            get { return (int)(DateTime.Today - firstStart).TotalDays + 1; }
        }

        public bool TrialStartedNow { get; private set; }

        public bool TrialStartWindowShownInThisExecution { get; set; }

        public bool TrialWindowShownInThisExecution { get; set; }
    }
}
