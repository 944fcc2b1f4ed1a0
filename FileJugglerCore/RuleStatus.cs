/*
 * Holds a rule's activity, its two messages and its processed-file count for display. Rule calls
 * SetActivity and SetAction as it works, and calls Reload after changing its state. Each change
 * raises PropertyChanged on the calling thread.
 */
using System.ComponentModel;

namespace FileJugglerCore
{
    public enum RuleActivityStatus
    {
        Stopped,
        Waiting,
        Processing,
        Error,
    }

    /// <summary>What a rule is doing; changes are raised from the rule's worker thread.</summary>
    public class RuleStatus : INotifyPropertyChanged
    {
        private readonly Rule rule;
        /// <summary>
        /// -1 means the count has not been read yet. It is loaded on first use.
        /// </summary>
        private int filesProcessed = -1;

        public RuleStatus(Rule rule)
        {
            this.rule = rule;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public RuleActivityStatus ActivityStatus { get; private set; }
        public string ActivityStatusMessage { get; private set; } = "Stopped";
        public string ActionStatusMessage { get; private set; } = "";

        /// <summary>The number of files the rule's state holds as processed.</summary>
        public int FilesProcessed
        {
            get
            {
                // The state is counted only once, and after that only Reload updates the count.
                if (filesProcessed < 0) filesProcessed = rule.State.Count;
                return filesProcessed;
            }
        }

        /// <summary>Re-reads the processed count after the rule's state was changed.</summary>
        public void Reload()
        {
            filesProcessed = rule.State.Count;
            OnPropertyChanged(nameof(FilesProcessed));
        }

        /// <summary>
        /// Both properties are set before either event is raised, so a listener of the first event
        /// already sees the new message.
        /// </summary>
        internal void SetActivity(RuleActivityStatus status, string message)
        {
            ActivityStatus = status;
            ActivityStatusMessage = message;
            OnPropertyChanged(nameof(ActivityStatus));
            OnPropertyChanged(nameof(ActivityStatusMessage));
        }

        internal void SetAction(string message)
        {
            ActionStatusMessage = message;
            OnPropertyChanged(nameof(ActionStatusMessage));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
