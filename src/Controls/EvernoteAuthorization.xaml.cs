/*
 * Runs the three-legged OAuth sign-in against the Evernote host inside a window. The constructor
 * starts a background worker that requests a temporary token, and when it completes the embedded
 * browser opens the authorization page with that token. When the browser tries to navigate to the
 * callback URL, the token and verifier are read from that URL and exchanged for an access token,
 * which is stored in AuthToken, and the window closes. tempCredToken is written by the worker and
 * read by the completion handler, which runs only after DoWork returns.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Navigation;

using FileJuggler.Controls;

using FileJugglerCore.Actions.Evernote;

namespace FileJuggler.Controls
{
    /// <summary>
    /// Interaction logic for EvernoteAuthorization.xaml
    /// </summary>
    public partial class EvernoteAuthorization : Window
    {
        /// <summary>
        /// This URL is never loaded; WebBrowserNavigating looks for it as a substring to detect the
        /// redirect that follows the user's approval.
        /// </summary>
        private const string requestTokenCallbackUrl = "https://www.callback-host.example/evernote/oathcallback";
        private readonly BackgroundWorker tempCredBackgroundWorker;

        /// <summary>
        /// Stays null if the request fails or the response lacks oauth_token, and a null
        /// interpolates as empty text into the page URL.
        /// </summary>
        private string tempCredToken;

        public EvernoteAuthorization()
        {
            InitializeComponent();

            webBrowser.Navigating += WebBrowserNavigating;

            tempCredBackgroundWorker = new BackgroundWorker();
            tempCredBackgroundWorker.DoWork += GetTempCredentials;
            tempCredBackgroundWorker.RunWorkerCompleted += ShowAuthorizationPage;
            tempCredBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Null until the callback is seen, so it stays null if the user closes the window first;
        /// an empty string means the token exchange failed.
        /// </summary>
        public string AuthToken { get; private set; }

        private void GetTempCredentials(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The request uses the PLAINTEXT signature method, so the signature is sent as
                // literal text in the query rather than computed from the request.
                var authRequest =
                    $"{EvernoteConfiguration.EvernoteHost}/oauth?oauth_consumer_key={EvernoteConfiguration.ConsumerKey}" +
                    $"&oauth_signature={EvernoteConfiguration.ConsumerSecret}%26&oauth_signature_method=PLAINTEXT" +
                    $"&oauth_callback={Uri.EscapeDataString(requestTokenCallbackUrl)}";

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(authRequest);
                var response = httpWebRequest.GetResponse();
                using (var receiveStream = new StreamReader(response.GetResponseStream()))
                {
                    // The body is parsed as a query string, not as HTML, so GetUrlParameter can
                    // pull oauth_token out of it.
                    string html = receiveStream.ReadToEnd();
                    tempCredToken = GetUrlParameter(html, "oauth_token");
                }
            }
            catch
            {
                MessageBox.Show("Could not connect to evernote.com for pre-authorization");
            }
        }

        private void ShowAuthorizationPage(object sender, RunWorkerCompletedEventArgs e)
        {
            var url = $"{EvernoteConfiguration.EvernoteHost}/OAuth.action?oauth_token={tempCredToken}";
            webBrowser.Navigate(url);
        }

        private void WebBrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // Contains is used instead of equality because the redirect appends oauth_token and
            // oauth_verifier as query parameters to the callback URL.
            if (e.Uri.AbsoluteUri.Contains(requestTokenCallbackUrl))
            {
                var returnedUri = e.Uri.AbsoluteUri;
                var tempToken = GetUrlParameter(returnedUri, "oauth_token");
                var tempVerifier = GetUrlParameter(returnedUri, "oauth_verifier");

                // This runs synchronously on the UI thread, so the window stays unresponsive until
                // the exchange returns.
                AuthToken = GetAccessToken(tempToken, tempVerifier);

                // Cancelling keeps the browser from trying to load the callback URL before the
                // window closes.
                e.Cancel = true;
                Close();
            }
        }

        private string GetAccessToken(string tempToken, string tempVerifier)
        {
            try
            {
                var authRequest =
                    $"{EvernoteConfiguration.EvernoteHost}/oauth?oauth_consumer_key={EvernoteConfiguration.ConsumerKey}" +
                    $"&oauth_signature={EvernoteConfiguration.ConsumerSecret}%26&oauth_signature_method=PLAINTEXT" +
                    $"&oauth_token={Uri.EscapeDataString(tempToken)}&oauth_verifier={Uri.EscapeDataString(tempVerifier)}";

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(authRequest);
                var response = httpWebRequest.GetResponse();
                using (var receiveStream = new StreamReader(response.GetResponseStream()))
                {
                    string html = receiveStream.ReadToEnd();
                    return GetUrlParameter(html, "oauth_token");
                }
            }
            catch
            {
                MessageBox.Show("Could not connect to evernote.com for authorization");
                return "";
            }
        }

        /// <summary>
        /// Finds the name case-insensitively in a lowercase copy, then cuts the value from the
        /// original string at the same offsets, so the value keeps its case. For example, with
        /// "a=1&amp;OAuth_Token=Xy%20Z&amp;b=2" the value starts at 4+12=16 and ends at the '&amp;'
        /// at 22, giving "Xy%20Z", which unescapes to "Xy Z".
        /// </summary>
        private string GetUrlParameter(string url, string parameterName)
        {
            string lowerUrl = url.ToLower();
            parameterName = parameterName.ToLower();

            // The trailing '=' keeps a name such as "oauth_token" from matching inside
            // "oauth_token_secret".
            if (!parameterName.EndsWith("="))
            {
                parameterName += "=";
            }

            int startIndex = lowerUrl.IndexOf(parameterName);
            if (startIndex == -1)
            {
                return null;
            }

            startIndex += parameterName.Length;
            int endIndex = lowerUrl.IndexOf("&", startIndex);
            // A parameter with no following '&' is the last one, so its value runs to the end of
            // the string.
            if (endIndex == -1)
            {
                endIndex = lowerUrl.Length;
            }
            int length = endIndex - startIndex;
            string parameterValue = url.Substring(startIndex, length);

            return Uri.UnescapeDataString(parameterValue);
        }
    }
}
