/*
 * Tests the CreateEvernote action against a NoteStore kept on disk in
 * EvernoteConfiguration.NoteStoreFolder. An auth token from that store, saved in controller state,
 * lets the notebook list and the action work. Without a token the action writes nothing and logs
 * why. Run executes one rule once on a file and waits for it to finish.
 */
using System.IO;
using System.Linq;
using Evernote;
using FileJugglerCore.Actions.Evernote;
using FileJugglerCore.Log;
using Xunit;

namespace FileJugglerCore.Tests
{
    public class EvernoteTests : EngineTestBase
    {
        private void Run(string file, CreateEvernote action)
        {
            MakeRule(NameContains("report"), action).RunOnce(new[] { file }).Wait();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RuleCreatesNoteHoldingTheFileInTheChosenOrDefaultNotebook(bool chooseNotebook)
        {
            var store = new NoteStore(EvernoteConfiguration.NoteStoreFolder);
            string token = store.Authorize();
            var work = store.CreateNotebook(token, "Work");
            // Saving the token in controller state is what supplies Controller.EvernoteAuthToken
            // below.
            Controller.ControllerState.Evernote.SaveAuthToken(token);

            var list = new EvernoteNotebookList(Controller.EvernoteAuthToken);
            Assert.False(list.Error);
            Assert.Equal(new[] { "First Notebook True", "Work False" }, list.Notebooks.Select(n => n.Name + " " + n.Default).OrderBy(n => n));
            string notebook = chooseNotebook ? work.Guid : list.Notebooks.Single(n => n.Default).Guid;

            string file = MakeFile("report.txt", "quarterly");
            // A null notebook sends the note to the default notebook. The tag text "work, reports
            // ," is stored as "work, reports", without the empty last tag.
            Run(file, new CreateEvernote { NotebookGuid = chooseNotebook ? work.Guid : null, Tags = "work, reports ," });

            // Each note is a .txt file in its notebook's folder, next to that folder's
            // notebook.txt. The attached file is kept in a folder named like the note without its
            // extension.
            string note = Directory.GetFiles(Path.Combine(EvernoteConfiguration.NoteStoreFolder, notebook), "*.txt").Single(f => !f.EndsWith("notebook.txt"));
            var lines = File.ReadAllLines(note);
            Assert.Contains("Title: report.txt", lines);
            Assert.Contains("Tags: work, reports", lines);
            Assert.Equal("quarterly", File.ReadAllText(Path.Combine(Path.ChangeExtension(note, null), "report.txt")));
            // Creating the note leaves the original file in place.
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void WithoutTokenTheActionFailsAndLogsWhy()
        {
            string file = MakeFile("report.txt");
            Run(file, new CreateEvernote { Tags = "work" });

            // Without a token no store folder is created at all, and exactly one log entry
            // explains the refusal.
            Assert.False(Directory.Exists(EvernoteConfiguration.NoteStoreFolder));
            var found = new LiteDbLogQuery(new LiteDbLogQueryFilter { Message = "not authorized to create Evernote notes" }, 10, Controller.RuleDescriptions.GetRuleDescriptions());
            Assert.Equal(1, found.Count);
        }
    }
}
