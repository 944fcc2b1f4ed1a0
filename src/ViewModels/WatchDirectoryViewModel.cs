/*
 * Presents a watched folder's settings for editing and writes the name, path, sub-folder flag and
 * polling interval through to the wrapped WatchDirectory. The interval is edited as a number
 * string plus a unit index and converted to seconds in UpdateWatchDirectoryInterval; 0 means
 * polling is off and the folder is monitored instead. Network paths make monitor mode unavailable,
 * and CheckMonitorModeAvailability checks this again whenever the path changes.
 */
using System.Windows;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Monitor;

namespace FileJuggler.ViewModels
{
    /// <summary>
    /// ViewModel for a WatchDirectory item. Wraps the FileJugglerCore.Monitor.WatchDirectory model
    /// with some extra properties to set/get from the ViewModels.
    /// </summary>
    public class WatchDirectoryViewModel : TreeViewItemViewModel
    {
        private readonly WatchDirectory watchDirectory;

        /// <summary>
        /// Text typed by the user; only values that int.TryParse accepts reach the model.
        /// </summary>
        private string intervalNumber;
        /// <summary>
        /// 0 means seconds and 1 means minutes; UpdateWatchDirectoryInterval treats any value other
        /// than 1 as seconds.
        /// </summary>
        private int intervalDurationIndex;

        private bool intervalModeEnabled;


        public WatchDirectoryViewModel(WatchDirectory watchDirectory) : base(null)
        {
            this.watchDirectory = watchDirectory;
            // Monitor mode starts unavailable for paths that PathHelper.IsNetworkPath reports as
            // network paths.
            MonitorModeAvailable = !PathHelper.IsNetworkPath(watchDirectory.Path);

            // SetIntervalDefault must run before IntervalOptionsVisible is set, because it decides
            // intervalModeEnabled from the stored interval.
            SetIntervalDefault();
            IntervalOptionsVisible = intervalModeEnabled;
        }

        public WatchDirectory WatchDirectory
        {
            get { return watchDirectory; }
        }

        public string DirectoryName
        {
            get { return watchDirectory.Name; }
            set { watchDirectory.Name = value; }
        }

        public string DirectoryPath
        {
            get { return watchDirectory.Path; }
            set
            {
                // Assigning the same path is ignored, so no notification is raised and no
                // availability check runs.
                if (watchDirectory.Path == value) return;
                watchDirectory.Path = value;

                OnPropertyChanged("DirectoryPath");

                CheckMonitorModeAvailability(); // Do this here in the view model, because a monitor doesn't use the properties
            }
        }

        /// <summary>
        /// Brings mode availability in line with the current path. A network path turns monitor
        /// mode off and, if monitoring was selected, switches to interval mode. A local path makes
        /// monitoring available again and turns interval mode off, which sets the stored interval
        /// to 0. When availability already matches the path type, nothing changes.
        /// </summary>
        public void CheckMonitorModeAvailability()
        {
            // MONITOR is AVAILABLE and IS A NETWORK PATH
            // -> Make MONITOR UNAVAILABLE and switch to INTERVAL mode if MONITOR was ON
            if (MonitorModeAvailable && PathHelper.IsNetworkPath(DirectoryPath))
            {
                MonitorModeAvailable = false;
                OnPropertyChanged("MonitorModeAvailable");
                if (MonitorModeEnabled)
                {
                    IntervalModeEnabled = true;
                    OnPropertyChanged("IntervalModeEnabled");
                }
            }

            // MONITOR is NOT AVAILABLE and IS NOT A NETWORK PATH
            // -> Make MONITOR AVAILABLE and turn INTERVAL mode OFF
            if (!MonitorModeAvailable && !PathHelper.IsNetworkPath(DirectoryPath))
            {
                MonitorModeAvailable = true;
                OnPropertyChanged("MonitorModeAvailable");
                IntervalModeEnabled = false;
                OnPropertyChanged("IntervalModeEnabled");
            }
        }


        public bool MonitorModeAvailable { get; set; }

        /// <summary>
        /// Each change is pushed straight to the model; with interval mode on and minutes selected,
        /// typing "5" stores 300 seconds.
        /// </summary>
        public string IntervalNumber
        {
            get { return intervalNumber; }
            set
            {
                if (value != intervalNumber)
                {
                    intervalNumber = value;
                    UpdateWatchDirectoryInterval();
                    OnPropertyChanged("IntervalNumber");
                }
            }
        }

        public int IntervalDurationIndex
        {
            get { return intervalDurationIndex; }
            set
            {
                if (value != intervalDurationIndex)
                {
                    intervalDurationIndex = value;
                    UpdateWatchDirectoryInterval();
                    OnPropertyChanged("IntervalDurationIndex");
                }
            }
        }

        /// <summary>
        /// Raises notifications for both modes, because MonitorModeEnabled is derived from the same
        /// field, and rewrites the model's interval for the new mode.
        /// </summary>
        public bool IntervalModeEnabled
        {
            get { return intervalModeEnabled; }
            set
            {
                intervalModeEnabled = value;
                OnPropertyChanged("IntervalModeEnabled");
                OnPropertyChanged("MonitorModeEnabled");
                UpdateWatchDirectoryInterval();
            }
        }

        /// <summary>
        /// The inverse of IntervalModeEnabled, backed by the same field.
        /// </summary>
        public bool MonitorModeEnabled
        {
            get { return !intervalModeEnabled; }
            set { intervalModeEnabled = !value; }
        }

        public Visibility IntervalOptionsVisibility { get; private set; }

        private bool intervalOptionsVisible;
        /// <summary>
        /// Maps the flag to Visible or Collapsed for binding to a Visibility property, and raises
        /// change notifications for both properties.
        /// </summary>
        public bool IntervalOptionsVisible
        {
            get { return intervalOptionsVisible; }
            set
            {
                intervalOptionsVisible = value;
                if (intervalOptionsVisible)
                {
                    IntervalOptionsVisibility = Visibility.Visible;
                    OnPropertyChanged("IntervalOptionsVisible");
                    OnPropertyChanged("IntervalOptionsVisibility");
                }
                else
                {
                    IntervalOptionsVisibility = Visibility.Collapsed;
                    OnPropertyChanged("IntervalOptionsVisible");
                    OnPropertyChanged("IntervalOptionsVisibility");
                }
            }
        }


        public bool WatchSubDirs
        {
            get { return watchDirectory.WatchSubDirs; }
            set
            {
                // The model is always written, but PropertyChanged fires only when the value was
                // different.
                var changed = watchDirectory.WatchSubDirs != value;
                watchDirectory.WatchSubDirs = value;
                if (changed)
                    OnPropertyChanged("WatchSubDirs");
            }
        }


        /// <summary>
        /// Converts the edited number to seconds. With unit index 1, "2" becomes 120; with any
        /// other index, "45" stays 45. Text that does not parse leaves the model's interval as it
        /// was. With interval mode off, the interval is set to 0.
        /// </summary>
        private void UpdateWatchDirectoryInterval()
        {
            if (intervalModeEnabled)
            {
                int inum;
                if (int.TryParse(intervalNumber, out inum))
                {
                    // minute is 60 seconds
                    if (intervalDurationIndex == 1) watchDirectory.Interval = inum * 60;
                    // Otherwise its seconds
                    else watchDirectory.Interval = inum;
                }
            }
            else // interval mode is not enabled 
                watchDirectory.Interval = 0; // switch it off
        }


        /// <summary>
        /// Splits the stored interval in seconds into the edit fields. 0 gives "10" with interval
        /// mode off. A whole number of minutes, such as 120, gives "2" with minutes. Any other
        /// value, such as 90 or 30, stays in seconds as "90" or "30". Every non-zero interval turns
        /// interval mode on.
        /// </summary>
        private void SetIntervalDefault()
        {
            if (watchDirectory.Interval == 0)
            {
                // interval is off.
                // Set default to 10 seconds
                intervalNumber = "10";
                intervalModeEnabled = false;
            }
            else
            {
                // Interval mode is set first, so the IntervalDurationIndex setter below keeps the stored interval.
                intervalModeEnabled = true;
                var interval = watchDirectory.Interval;
                if (interval >= 60)
                {
                    if ((interval % 60) == 0)
                    {
                        intervalNumber = (interval / 60).ToString();
                        IntervalDurationIndex = 1;
                    }
                    else
                    {
                        intervalNumber = interval.ToString();
                        IntervalDurationIndex = 0;
                    }
                }
                else
                {
                    intervalNumber = interval.ToString();
                    IntervalDurationIndex = 0;
                }
            }

            OnPropertyChanged("IntervalNumber");
            OnPropertyChanged("IntervalDurationIndex");
            OnPropertyChanged("IntervalModeEnabled");
        }

    }
}
