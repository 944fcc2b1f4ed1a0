/*
 * Holds the licence and trial state for one run of the program. No licence key is kept here: the
 * program is unlicensed and runs as a trial. The trial is counted in days from the first start,
 * whose date is stored in the configuration folder on the run that starts the trial; that run
 * reports TrialStartedNow. The two flags record which trial windows this run has already shown.
 */
using System;
using System.Globalization;
using System.IO;
using FileJugglerCore;

namespace FileJuggler
{
    public class LicenseHelper
    {
        private const string FirstStartFileName = "FirstStart.txt";
        private readonly DateTime firstStart;

        public LicenseHelper()
        {
            string firstStartFile = Path.Combine(CoreConfig.Instance.ConfigurationPath, FirstStartFileName);

            if (File.Exists(firstStartFile) &&
                DateTime.TryParseExact(File.ReadAllText(firstStartFile).Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out firstStart))
            {
                return;
            }

            firstStart = DateTime.Today;
            Directory.CreateDirectory(CoreConfig.Instance.ConfigurationPath);
            File.WriteAllText(firstStartFile, firstStart.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            TrialStartedNow = true;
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
