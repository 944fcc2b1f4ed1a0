/*
 * Holds the two status-bar texts. Each setter stores the value and then raises PropertyChanged
 * synchronously on the thread that set it.
 */
using System.ComponentModel;

namespace FileJugglerCore
{
    /// <summary>Status texts of the controller for the status bar; changes may be raised from any thread.</summary>
    public class ControllerStatus : INotifyPropertyChanged
    {
        private string activityStatusMessage = "Rules are stopped";
        private string actionStatusMessage = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public string ActivityStatusMessage
        {
            get => activityStatusMessage;
            // The event fires on every assignment, even when the new text equals the old one.
            set { activityStatusMessage = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActivityStatusMessage))); }
        }

        public string ActionStatusMessage
        {
            get => actionStatusMessage;
            set { actionStatusMessage = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActionStatusMessage))); }
        }
    }
}
