/*
 * Collects a feedback comment and an optional reply address, and sends them as a form-encoded POST
 * on a background worker. SendClick builds the form body on the UI thread and passes it as the
 * worker argument. DoWork posts the body and stores true or false in Result. The completion
 * handler shows a message based on that flag and then closes the window whatever the outcome.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;

namespace FileJuggler
{
    /// <summary>
    ///   Interaction logic for FeedbackWindow.xaml
    /// </summary>
    public partial class FeedbackWindow
    {
        private readonly BackgroundWorker sendCommentWorker;
        /// <summary>
        /// Holds the address box's starting text from the XAML, so the checkbox handler can tell
        /// whether the user has typed an address yet.
        /// </summary>
        private string emailBoxDefaultText = "";

        public FeedbackWindow()
        {
            InitializeComponent();

            emailBoxDefaultText = EmailAddressBox.Text;

            sendCommentWorker = new BackgroundWorker();
            sendCommentWorker.DoWork += SendCommentWorkerOnDoWork;
            sendCommentWorker.RunWorkerCompleted += SendCommentWorkerOnRunWorkerCompleted;
        }

        private void ReplyCheckboxChecked(object sender, RoutedEventArgs e)
        {
            EmailAddressBox.IsEnabled = true;

            EmailAddressBox.Focus();

            // Selecting the untouched starting text lets the user type over it at once. Text the
            // user has already entered is left unselected.
            if (EmailAddressBox.Text == emailBoxDefaultText)
            {
                EmailAddressBox.SelectAll();
            }
        }

        private void ReplyCheckboxUnchecked(object sender, RoutedEventArgs e)
        {
            EmailAddressBox.IsEnabled = false;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SendClick(object sender, RoutedEventArgs e)
        {
            // Stays disabled while the worker runs, since calling RunWorkerAsync on a busy
            // BackgroundWorker throws. It is never re-enabled, because both outcomes close the
            // window.
            SendButton.IsEnabled = false;

            var subject = "FileJuggler Feedback comment";
            var message = CommentBox.Text;
            // This fixed address is sent unless the user asks for a reply.
            var email = "feedback@mailhost.example";
            // IsChecked is a nullable bool. Only true switches to the typed address; false and the
            // indeterminate null keep the fixed one.
            if (requestReply.IsChecked.HasValue)
            {
                if (requestReply.IsChecked == true)
                {
                    email = EmailAddressBox.Text;
                }
            }

            // Each value is percent-escaped, so an & or = in the comment cannot split the form
            // fields. For example, a message "a&b" is sent as "a%26b".
            var postData = "client=YOUR_CLIENT_KEY&email=" + Uri.EscapeDataString(email) + "&ticket[message]=" + Uri.EscapeDataString(message) + "&ticket[subject]=" + Uri.EscapeDataString(subject);
            sendCommentWorker.RunWorkerAsync(postData);
        }

        private void SendCommentWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            try
            {
                string postData = doWorkEventArgs.Argument as string;

                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                WebRequest request = WebRequest.Create("https://feedback.example/api/v1/tickets.json");
                request.Method = "POST";
                // ContentLength must be the UTF-8 byte count, not the string length. Any non-ASCII
                // character in the comment takes more than one byte.
                request.ContentLength = byteArray.Length;
                request.ContentType = "application/x-www-form-urlencoded";

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(byteArray, 0, byteArray.Length);
                }

                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // The body is read and thrown away. Success means only that no exception was
                    // raised; GetResponse throws a WebException for an error status, which lands
                    // in the catch.
                    reader.ReadToEnd();
                }

                doWorkEventArgs.Result = true;
            }
            catch (Exception exception)
            {
                ((App)Application.Current).Controller.Logger.Error("Could not submit feedback form: {message}", exception.Message);
                // The catch turns every failure (network, status or encoding) into a false result
                // instead of a worker error.
                doWorkEventArgs.Result = false;
            }
        }

        private void SendCommentWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // The null check guards the unboxing cast. Any result other than true shows the
            // failure message.
            if ((runWorkerCompletedEventArgs.Result != null) && ((bool) runWorkerCompletedEventArgs.Result))
            {
                MessageBox.Show(this, "Your message has been sent. Thanks!", "Feedback");
                Close();
            }
            else
            {
                MessageBox.Show(this, "Could not send your message. Please try again later, or send an email: support@feedback.example.", "Feedback");
                Close();
            }
        }
    }
}
