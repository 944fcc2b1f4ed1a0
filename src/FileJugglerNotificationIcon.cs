/*
 * Owns the tray icon: it loads the image from an application resource, adds a one-item close menu,
 * relays mouse and close clicks as its own events, and shows balloon messages. Every Show method
 * first records which kind of message it is in a single shared field. When a balloon is clicked,
 * the action follows that field: it opens a rule, the update window, or a web page. A newer
 * message therefore replaces the action of an older one still on screen. Remove hides and disposes
 * the icon.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using FileJugglerCore;
using FileJugglerCore.ExceptionReporting;
using Application = System.Windows.Application;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

namespace FileJuggler
{
    public class FileJugglerNotificationIcon
    {
        private readonly NotifyIcon notifyIcon;
        private ContextMenu menu;
        private Rule configurationErrorRule;
        /// <summary>
        /// Written by each Show method before its balloon appears and read only by TipClicked. It
        /// starts as None.
        /// </summary>
        private MessageClickActionTypes actionType;

        public event EventHandler<EventArgs> CloseClick;

        public event EventHandler<MouseEventArgs> MouseClick;

        public FileJugglerNotificationIcon()
        {
            notifyIcon = new NotifyIcon();

            const string resourceIcon = "/Resources/Icon3-ico.ico";
            // The null-conditional lets a missing resource stream leave the icon without an image
            // instead of throwing here.
            using (Stream iconStream = Application.GetResourceStream(new Uri(resourceIcon, UriKind.Relative))?.Stream)
            {
                if (iconStream != null)
                {
                    notifyIcon.Icon = new System.Drawing.Icon(iconStream);
                } 
            }

            CreateMenu();

            notifyIcon.MouseClick += OnMouseClick;
            notifyIcon.BalloonTipClicked += TipClicked;
            notifyIcon.Visible = true;
        }


        private void CreateMenu()
        {
            menu = new ContextMenu();

            menu.MenuItems.Add(new MenuItem("Close", OnCloseClick));
            notifyIcon.ContextMenu = menu;
        }

        /// <summary>
        /// Exceptions thrown by subscribers are caught and reported to the log here, so they do not
        /// propagate out of this menu callback.
        /// </summary>
        private void OnCloseClick(object sender, EventArgs e)
        {
            try
            {
                CloseClick?.Invoke(this, e);
            }
            catch (Exception exception)
            {
                new ExceptionReporter().ReportException(exception, false, false);
            }
        }

        /// <summary>
        /// Subscriber exceptions are caught and reported here for the same reason as in OnCloseClick.
        /// </summary>
        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                MouseClick?.Invoke(this, e);
            }
            catch (Exception e2)
            {
                new ExceptionReporter().ReportException(e2, false, false);
            }
        }

        /// <summary>
        /// Only the action matching the last shown message runs, so balloons from ShowInfo or
        /// ShowError do nothing when clicked. A configuration error also needs a stored rule. The
        /// main window must be a MainWindow for the cast to succeed.
        /// </summary>
        private void TipClicked(object sender, EventArgs eventArgs)
        {
            if (actionType == MessageClickActionTypes.ConfigurationError && configurationErrorRule != null)
            {
                var window = (MainWindow)Application.Current.MainWindow;
                window.Show();
                window.ShowRule(configurationErrorRule);
            }
            if (actionType == MessageClickActionTypes.UpdateInfo)
            {
                var window = (MainWindow)Application.Current.MainWindow;
                window.Show();
                window.ShowUpdateWindow();
            }
            if (actionType == MessageClickActionTypes.TrialInfo)
            {
                Process.Start("https://www.sorting-tool.example/buy?utm_source=FileJuggler&utm_medium=notifyTrial");
            }
            if (actionType == MessageClickActionTypes.FeedbackOffer)
            {
                Process.Start("https://www.sorting-tool.example/feedback?utm_source=FileJuggler&utm_medium=notifyFeedbackOffer");
            }
            if (actionType == MessageClickActionTypes.FeedbackLicensed)
            {
                Process.Start("https://www.sorting-tool.example/feedback?utm_source=FileJuggler&utm_medium=notifyFeedback");
            }
        }

        public void Remove()
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }

        /// <summary>
        /// The timeout is given in milliseconds, so 10000 asks for ten seconds.
        /// </summary>
        private void ShowBallonTip(string title, string message)
        {
            notifyIcon.ShowBalloonTip(10000, title, message, ToolTipIcon.Info);
        }


        public void ShowInfo(string title, string message)
        {
            actionType = MessageClickActionTypes.None;
            ShowBallonTip(title, message);
        }

        public void ShowError(string title, string message)
        {
            actionType = MessageClickActionTypes.None;
            notifyIcon.ShowBalloonTip(10000, title, message, ToolTipIcon.Error);

        }

        public void ShowRuleConfigurationError(string title, string message, Rule rule)
        {
            actionType = MessageClickActionTypes.ConfigurationError;
            // The rule is kept so that a later balloon click can open it for editing.
            configurationErrorRule = rule;
            message += "\r\n\r\nClick here to edit rule.";
            notifyIcon.ShowBalloonTip(10000, title, message, ToolTipIcon.Error);
        }

        public void ShowUpdateInfo(string version, DateTime release)
        {
            actionType = MessageClickActionTypes.UpdateInfo;
            // ToShortDateString formats the release date using the current culture.
            ShowBallonTip("New version of File Juggler available", "Version " + version + "\r\nReleased " + release.ToShortDateString());
        }

        public void ShowFeedbackLicened()
        {
            actionType = MessageClickActionTypes.FeedbackLicensed;
            ShowBallonTip("What do you think of File Juggler?", "Fill out this short feedback form.");
        }

     
        public void ShowTrialInfo(string title, string message)
        {
            actionType = MessageClickActionTypes.TrialInfo;
            ShowBallonTip(title, message);
        }

        private enum MessageClickActionTypes
        {
            None,
            ConfigurationError,
            UpdateInfo,
            TrialInfo,
            FeedbackOffer,
            FeedbackLicensed
        }
    }
}
