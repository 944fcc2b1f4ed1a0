// Stand-in for the Evernote note service (not available here): the notebooks of an account and the notes it is
// given (title, tags, the attached file), kept in a local folder; it accepts only the auth tokens it has granted.
// Folder layout: tokens.txt (granted tokens); <notebook guid>/notebook.txt (name, default); per note
// <notebook guid>/<note guid>.txt (title, tags, attachment) and <notebook guid>/<note guid>/<attached file>.
// Each of these files says in its first line what it is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evernote
{
    public class Notebook
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public bool Default { get; set; }
    }

    public class NoteStore
    {
        private readonly string folder;

        public NoteStore(string folder)
        {
            this.folder = folder;
        }

        private string TokensFile => Path.Combine(folder, "tokens.txt");

        // The service's grant of access (what its authorization pages end in): records a new token; the account gets
        // its default notebook when it has none.
        public string Authorize()
        {
            Directory.CreateDirectory(folder);
            if (!File.Exists(TokensFile))
            {
                File.WriteAllText(TokensFile, "# Auth tokens granted by the Evernote stand-in" + Environment.NewLine);
            }
            var token = "S=" + System.Guid.NewGuid().ToString("N");
            File.AppendAllText(TokensFile, token + Environment.NewLine);
            if (!ReadNotebooks().Any())
            {
                CreateNotebook(token, "First Notebook");
            }
            return token;
        }

        // The account's first notebook is its default one.
        public Notebook CreateNotebook(string authToken, string name)
        {
            Validate(authToken);
            var notebook = new Notebook { Guid = System.Guid.NewGuid().ToString(), Name = name, Default = !ReadNotebooks().Any() };
            Directory.CreateDirectory(Path.Combine(folder, notebook.Guid));
            Write(Path.Combine(folder, notebook.Guid, "notebook.txt"), "Notebook", ("Name", name), ("Default", notebook.Default.ToString()));
            return notebook;
        }

        public List<Notebook> ListNotebooks(string authToken)
        {
            Validate(authToken);
            return ReadNotebooks().ToList();
        }

        // Creates a note in the given notebook (the default notebook when notebookGuid is null) with the file
        // attached.
        public void CreateNote(string authToken, string title, IEnumerable<string> tags, string notebookGuid, string attachedFile)
        {
            Validate(authToken);
            var notebook = ReadNotebooks().FirstOrDefault(n => notebookGuid == null ? n.Default : n.Guid == notebookGuid)
                ?? throw new ArgumentException("There is no notebook " + (notebookGuid ?? "marked as default"));
            var noteGuid = System.Guid.NewGuid().ToString();
            var resourceFolder = Path.Combine(folder, notebook.Guid, noteGuid);
            Directory.CreateDirectory(resourceFolder);
            File.Copy(attachedFile, Path.Combine(resourceFolder, Path.GetFileName(attachedFile)));
            Write(Path.Combine(folder, notebook.Guid, noteGuid + ".txt"), "Note", ("Title", title), ("Tags", string.Join(", ", tags)),
                ("Created", DateTime.Now.ToString("s")), ("Attachment", Path.Combine(noteGuid, Path.GetFileName(attachedFile))));
        }

        private void Validate(string authToken)
        {
            if (string.IsNullOrWhiteSpace(authToken) || !File.Exists(TokensFile) || !File.ReadLines(TokensFile).Skip(1).Contains(authToken))
            {
                throw new UnauthorizedAccessException("The auth token is not one this note store has granted");
            }
        }

        private IEnumerable<Notebook> ReadNotebooks()
        {
            if (!Directory.Exists(folder))
            {
                yield break;
            }
            foreach (var notebookFile in Directory.GetDirectories(folder).Select(d => Path.Combine(d, "notebook.txt")).Where(File.Exists))
            {
                var values = File.ReadLines(notebookFile).Skip(1).Select(l => l.Split(new[] { ": " }, 2, StringSplitOptions.None))
                    .Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
                yield return new Notebook
                {
                    Guid = Path.GetFileName(Path.GetDirectoryName(notebookFile)),
                    Name = values["Name"],
                    Default = values["Default"] == bool.TrueString
                };
            }
        }

        private static void Write(string path, string kind, params (string Key, string Value)[] values)
        {
            File.WriteAllLines(path, new[] { $"# {kind} kept by the Evernote stand-in" }.Concat(values.Select(v => v.Key + ": " + v.Value)));
        }
    }
}
