using System;
using System.Collections.Generic;
using System.Linq;
using Evernote;

namespace FileJugglerCore.Actions.Evernote
{
    /// <summary>The notebooks of the Evernote account the auth token gives access to; Error when they could not be listed.</summary>
    public class EvernoteNotebookList
    {
        public EvernoteNotebookList(string authToken)
        {
            try
            {
                Notebooks = new NoteStore(EvernoteConfiguration.NoteStoreFolder).ListNotebooks(authToken)
                    .Select(n => new NotebookIdentifier { Guid = n.Guid, Name = n.Name, Default = n.Default }).ToList();
            }
            catch (Exception)
            {
                Error = true;
                Notebooks = new List<NotebookIdentifier>();
            }
        }

        public bool Error { get; }

        public IEnumerable<NotebookIdentifier> Notebooks { get; }
    }
}
