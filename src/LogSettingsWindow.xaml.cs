/*
 * Shows the controller's log settings and log statistics, and writes edits back when Apply or OK
 * is pressed. UpdateFromControllerViewModel copies settings and stats into the controls, and
 * SaveSettingsToControllerViewModel copies them back and may start a purge. After a save, the form
 * is refreshed at once and again when the controller raises LogPurged. The subscription is made in
 * the constructor and removed on Closing, so the controller stops calling into a closed window.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using FileJuggler.ViewModels;
using FileJugglerCore.FileSystem;

namespace FileJuggler
{
    /// <summary>
    /// Interaction logic for LogSettingsWindow.xaml
    /// </summary>
    public partial class LogSettingsWindow : Window
    {
        private readonly ControllerViewModel controllerViewModel;
        /// <summary>
        /// Matches any run of characters other than digits, '.' and '-'; text containing such a
        /// character is blocked in TextBox_PreviewTextInput.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9.-]+");

        public LogSettingsWindow(ControllerViewModel controllerViewModel)
        {
            this.controllerViewModel = controllerViewModel;
            InitializeComponent();
            // Must follow InitializeComponent, because the named controls do not exist before it
            // runs.
            UpdateFromControllerViewModel();

            // The controller's event holds a delegate to this window, so it is removed again in
            // LogSettingsWindow_Closing.
            controllerViewModel.Controller.LogPurged += Controller_LogPurged;
            this.Closing += LogSettingsWindow_Closing;
        }

        private void LogSettingsWindow_Closing(object sender, CancelEventArgs e)
        {
            controllerViewModel.Controller.LogPurged -= Controller_LogPurged;
        }

        private void Controller_LogPurged(object sender, System.EventArgs e)
        {
            UpdateFromControllerViewModel();
        }

        private void UpdateFromControllerViewModel()
        {
            LogDebugCheckbox.IsChecked = controllerViewModel.ControllerState.LogSettings.LogDebug;
            LogPurgeCheckbox.IsChecked = controllerViewModel.ControllerState.LogSettings.PurgeLog;
            LogPurgeDaysInput.Text = controllerViewModel.ControllerState.LogSettings.LogPurgeAfterDays.ToString();
            // The days box is only editable while purging is on; the Checked and Unchecked
            // handlers keep this in step afterwards.
            LogPurgeDaysInput.IsEnabled = controllerViewModel.ControllerState.LogSettings.PurgeLog;
            // Joins the friendly file size, the record count and the oldest entry's age in days,
            // separated by bullets.
            LogStatsLabel.Content = PathHelper.FileSizeFriendly(controllerViewModel.LogStats.LogSizeBytes) + " • " + controllerViewModel.LogStats.RecordCount + " entries • " + controllerViewModel.LogStats.OldestEntryAgeDays + " days";
            // Resets the wait cursor that SaveSettingsToControllerViewModel sets before a purge.
            Cursor = Cursors.Arrow;
        }

        private void SaveSettingsToControllerViewModel()
        {
            controllerViewModel.ControllerState.LogSettings.LogDebug = LogDebugCheckbox.IsChecked.GetValueOrDefault();

            if (LogPurgeCheckbox.IsChecked.GetValueOrDefault())
            {
                controllerViewModel.ControllerState.LogSettings.PurgeLog = true;
                int days;
                // Text that passes the input filter can still fail to parse, for example "1.5" or
                // an empty box; in that case 90 days is stored instead.
                if (int.TryParse(LogPurgeDaysInput.Text, out days))
                {
                    controllerViewModel.ControllerState.LogSettings.LogPurgeAfterDays = days;
                }
                else
                {
                    controllerViewModel.ControllerState.LogSettings.LogPurgeAfterDays = 90;
                }

                // The wait cursor lasts until UpdateFromControllerViewModel runs, either at the
                // end of this method or when LogPurged fires.
                Cursor = Cursors.Wait;
                controllerViewModel.Controller.PurgeLog();
            }
            else
            {
                controllerViewModel.ControllerState.LogSettings.PurgeLog = false;
            }
            // Unchecking purge only clears the flag and leaves LogPurgeAfterDays unchanged; the
            // refresh then shows the stored values.
            UpdateFromControllerViewModel();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled drops the typed text, so only digits, '.' and '-' reach the box;
            // pasted text does not pass through this event.
            e.Handled = _regex.IsMatch(e.Text);
        }

        private void LogPurgeCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            LogPurgeDaysInput.IsEnabled = true;
        }

        private void LogPurgeCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            LogPurgeDaysInput.IsEnabled = false;
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            SaveSettingsToControllerViewModel();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            SaveSettingsToControllerViewModel();
            this.Close();
        }
    }
}
