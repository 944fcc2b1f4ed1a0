using System;
using System.Linq;
using Evernote;
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions.Evernote
{
    /// <summary>
    /// Creates an Evernote note titled with the file's name, with the file attached and Tags (comma-separated),
    /// in the notebook NotebookGuid or, when none is chosen, the default notebook. Needs the saved auth token.
    /// </summary>
    public class CreateEvernote : Action
    {
        public string NotebookGuid { get; set; }

        public string Tags { get; set; }

        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            string authToken = Controller.EvernoteAuthToken;
            if (string.IsNullOrEmpty(authToken))
            {
                throw new ActionConfigurationException("File Juggler is not authorized to create Evernote notes: sign in to Evernote in the action's settings");
            }
            var tags = (Tags ?? "").Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
            new NoteStore(EvernoteConfiguration.NoteStoreFolder).CreateNote(authToken, file.FileInfo.Name, tags, NotebookGuid, file.FullName);
            logger.Information("Created Evernote note {title} with tags {tags}", file.FileInfo.Name, string.Join(", ", tags));
            return file.FullName;
        }
    }
}
