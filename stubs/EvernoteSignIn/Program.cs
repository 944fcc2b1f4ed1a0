// Stand-in for the Evernote sign-in (OAuth) pages that the program's Evernote authorization window uses; the
// notes themselves are kept by the note-service stand-in in stubs/Evernote. It listens on EvernoteHost (the
// FILEJUGGLER_EVERNOTE_HOST setting, default this machine) and answers, as the window asks:
//   /oauth with oauth_callback               -> a temporary token
//   /OAuth.action?oauth_token=...            -> a page whose Authorize link goes to the callback with a verifier
//   /oauth with oauth_token and oauth_verifier -> an auth token granted by the note store (NoteStore.Authorize)
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Evernote;
using FileJugglerCore.Actions.Evernote;

namespace EvernoteSignIn
{
    public static class Program
    {
        // Temporary token -> (callback, verifier once authorized).
        private static readonly Dictionary<string, string[]> Requests = new Dictionary<string, string[]>();

        public static void Main()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(EvernoteConfiguration.EvernoteHost.TrimEnd('/') + "/");
            listener.Start();
            Console.WriteLine("Evernote sign-in stand-in listening on " + string.Join(", ", listener.Prefixes)
                + ", granting access to the notes in " + EvernoteConfiguration.NoteStoreFolder);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                var query = context.Request.QueryString;
                string token = query["oauth_token"];
                string answer;
                string type = "text/plain";
                if (context.Request.Url.AbsolutePath == "/OAuth.action" && token != null && Requests.TryGetValue(token, out var request))
                {
                    request[1] = Guid.NewGuid().ToString("N");
                    string link = request[0] + (request[0].Contains("?") ? "&" : "?") + "oauth_token=" + Uri.EscapeDataString(token)
                        + "&oauth_verifier=" + request[1];
                    answer = "<html><body><p>Allow File Juggler to create notes in your account?</p><a href=\"" + WebUtility.HtmlEncode(link)
                        + "\">Authorize</a></body></html>";
                    type = "text/html";
                }
                else if (context.Request.Url.AbsolutePath == "/oauth" && token == null && query["oauth_callback"] != null)
                {
                    token = Guid.NewGuid().ToString("N");
                    Requests[token] = new[] { query["oauth_callback"], null };
                    answer = "oauth_token=" + token + "&oauth_token_secret=&oauth_callback_confirmed=true";
                }
                else if (context.Request.Url.AbsolutePath == "/oauth" && token != null && Requests.TryGetValue(token, out request)
                    && request[1] != null && request[1] == query["oauth_verifier"])
                {
                    Requests.Remove(token);
                    answer = "oauth_token=" + Uri.EscapeDataString(new NoteStore(EvernoteConfiguration.NoteStoreFolder).Authorize());
                    Console.WriteLine(DateTime.Now + " access granted");
                }
                else
                {
                    context.Response.StatusCode = 401;
                    answer = "Unknown or unauthorized request";
                }

                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = type + "; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
