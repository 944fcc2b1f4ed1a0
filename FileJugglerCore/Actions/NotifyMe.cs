using System;
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions
{
    /// <summary>
    /// Shows Message (with variables) to the user: the engine logs it and raises Notification, which
    /// the program shows as a tray balloon.
    /// </summary>
    public class NotifyMe : Action
    {
        public static event EventHandler<NotificationEventArgs> Notification;

        public string Message { get; set; }

        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            string message = file.ReplaceVariables(Message);
            logger.Information("Notification: {message}", message);
            // A balloon can't show an empty text.
            if (!string.IsNullOrEmpty(message)) Notification?.Invoke(this, new NotificationEventArgs(file.FileInfo.Name, message));
            return file.FullName;
        }
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }
        public string Message { get; }
    }
}
