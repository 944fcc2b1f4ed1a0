// Stand-in for the licence server that the program's registration window asks. It listens on the
// address given as the first argument (default http://localhost:8731/register/, where the program
// sends registrations unless FILEJUGGLER_LICENSE_SERVER names another address), reads the posted
// name and key and answers in plain text. It has issued no licence keys, so it knows no key and
// refuses every registration: the program stays in its trial.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace LicenseServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:8731/register/");
            listener.Start();
            Console.WriteLine("License server stand-in listening on " + string.Join(", ", listener.Prefixes));

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                string answer = Check(ParseForm(body));
                Console.WriteLine(DateTime.Now + " " + answer);
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string Check(Dictionary<string, string> form)
        {
            form.TryGetValue("name", out string name);
            form.TryGetValue("key", out string key);
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(key))
            {
                return "Registration refused: name and license key are required.";
            }
            return "Registration refused: the license key " + key.Trim() + " is not known.";
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=', 2);
                form[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
            }
            return form;
        }
    }
}
