/*
 * Loads saved log entries on a background worker when the control is built, then adds them to the
 * list view's composite item source. DoWork fills historyItems. The completion handler runs only
 * after DoWork returns, so it reads the finished list and inserts it just after
 * NewLogItemsContainer. The effect is that saved history follows the entries added in this
 * session, with the newest saved entry first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Data;
using FileJugglerCore;
using FileJugglerCore.LogFile;

namespace FileJuggler.Controls
{
    /// <summary>
    ///   Interaction logic for LogView.xaml
    /// </summary>
    public partial class LogView
    {
        /// <summary>
        /// DoWork replaces this with a new list before it reads anything, so the completion handler
        /// always finds a list, even when the file is missing or unreadable.
        /// </summary>
        private List<LogItem> historyItems;
        private BackgroundWorker backgroundWorker;

        public LogView()
        {
            InitializeComponent();

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += BackgroundWorkerOnDoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorkerOnRunWorkerCompleted;
            backgroundWorker.RunWorkerAsync();
        }

        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            historyItems = new List<LogItem>();
            try
            {
                if (File.Exists(CoreConfig.Instance.LogFile))
                {
                    // The file is read under the shared log lock, so the read does not overlap
                    // other code that holds the same lock.
                    lock (Log.LogFileLock)
                    {
                        using (FileStream stream = new FileStream(CoreConfig.Instance.LogFile, FileMode.Open))
                        {
                            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

                            // Entries are serialized back to back with no count. Reading until the
                            // position reaches the length takes them all, in file order.
                            while (stream.Position != stream.Length)
                            {
                                historyItems.Add((LogItem) formatter.Deserialize(stream));
                            }

                            // Reversing puts the last-written entry at index 0.
                            historyItems.Reverse();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The entries read before the failure stay in historyItems, and the completion
                // handler still shows them.
                Log.AddError("Could not load logfile.");
            }
        }

        private void BackgroundWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            CollectionContainer collection = new CollectionContainer();
            collection.Collection = historyItems;
            // With no entries, nothing is inserted and the composite source keeps only its
            // existing parts.
            if (historyItems.Count > 0)
            {
                // The cast requires ItemsSource to be a CompositeCollection that holds
                // NewLogItemsContainer. Inserting at that index plus one places the saved history
                // right after the live entries.
                var compositeCollection = (System.Windows.Data.CompositeCollection) listView.ItemsSource;
                compositeCollection.Insert(compositeCollection.IndexOf(NewLogItemsContainer) + 1, collection);
            }
        }
    }
}
