/*
 * Stores the auth token and the notebook list in the "evernote" state document. Each read fetches
 * and deserializes the stored value again.
 */
using System.Collections.Generic;
using System.Linq;
using FileJugglerCore.Actions.Evernote;
using LiteDB;

namespace FileJugglerCore.State.LiteDb.Controller
{
    /// <summary>The Evernote auth token and the last notebook list fetched with it, saved at once.</summary>
    public class LiteDbEvernoteState : LiteDbState
    {
        public LiteDbEvernoteState(LiteDatabase database) : base(database, "evernote")
        {
        }

        /// <summary>
        /// Deserializes the whole list on each call, and gives 0 when none has been saved.
        /// </summary>
        public int NotebookCount => Notebooks.Count();

        public IEnumerable<NotebookIdentifier> Notebooks => Get(nameof(Notebooks), new List<NotebookIdentifier>());

        /// <summary>
        /// Null until a token has been saved.
        /// </summary>
        internal string AuthToken => Get<string>(nameof(AuthToken), null);

        public void SaveNotebooks(List<NotebookIdentifier> notebooks)
        {
            Set(nameof(Notebooks), notebooks);
        }

        public void SaveAuthToken(string authToken)
        {
            Set(nameof(AuthToken), authToken);
        }
    }
}
