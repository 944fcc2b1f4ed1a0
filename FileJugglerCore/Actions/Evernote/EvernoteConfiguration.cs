using System;
using System.IO;

namespace FileJugglerCore.Actions.Evernote
{
    /// <summary>
    /// Settings of the Evernote service, each read from an environment variable: the host (this machine unless
    /// set), the program's consumer key and secret (none in the code), and the folder of the note store
    /// stand-in (stubs/Evernote; default: Evernote in the configuration folder).
    /// </summary>
    public static class EvernoteConfiguration
    {
        public static string EvernoteHost => Setting("FILEJUGGLER_EVERNOTE_HOST") ?? "http://localhost:8732";

        public static string ConsumerKey => Setting("FILEJUGGLER_EVERNOTE_CONSUMER_KEY") ?? "";

        public static string ConsumerSecret => Setting("FILEJUGGLER_EVERNOTE_CONSUMER_SECRET") ?? "";

        public static string NoteStoreFolder => Setting("FILEJUGGLER_EVERNOTE_FOLDER") ?? Path.Combine(CoreConfig.Instance.ConfigurationPath, "Evernote");

        private static string Setting(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
