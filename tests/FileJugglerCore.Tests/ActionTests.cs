/*
 * Checks the file actions against real folders: each test makes files in the watched folder, runs
 * a rule over them once and waits for it to finish, then inspects the files, archives, events or
 * log left behind. The rule's only condition is NameContains with an empty string, which every
 * test file passes, so the actions decide the outcome. Tokens of predefined variables in targets,
 * names, commands and messages are checked after their per-file replacement.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FileJugglerCore.Actions;
using FileJugglerCore.Log;
using FileJugglerCore.Variables;
using Xunit;
using Action = FileJugglerCore.Actions.Action;

namespace FileJugglerCore.Tests
{
    public class ActionTests : EngineTestBase
    {
        /// <summary>
        /// Only CopyFileWhenTargetExists creates this folder; the move, copy and zip tests show the
        /// actions create a missing target folder themselves.
        /// </summary>
        private string Target => Path.Combine(Root, "target");

        /// <summary>
        /// Wait blocks on the task from RunOnce so the asserts see finished work; an exception in
        /// the run surfaces wrapped in an AggregateException.
        /// </summary>
        private void Run(string file, params Action[] actions)
        {
            MakeRule(NameContains(""), actions).RunOnce(new[] { file }).Wait();
        }

        /// <summary>
        /// Target already holds a.txt with "old". Overwrite replaces it with "new". AddNumber keeps
        /// it and copies to "a (2).txt", numbering from 2. Skip copies nothing. The source stays in
        /// every case.
        /// </summary>
        [Theory]
        [InlineData(TargetFileExistsHandling.Overwrite, "new", "a.txt")]
        [InlineData(TargetFileExistsHandling.AddNumber, "old", "a (2).txt,a.txt")]
        [InlineData(TargetFileExistsHandling.Skip, "old", "a.txt")]
        public void CopyFileWhenTargetExists(TargetFileExistsHandling handling, string expectedContent, string expectedFiles)
        {
            Directory.CreateDirectory(Target);
            File.WriteAllText(Path.Combine(Target, "a.txt"), "old");
            string file = MakeFile("a.txt", "new");
            Run(file, new CopyFile { TargetDirectory = Target, TargetFileExists = handling });
            Assert.True(File.Exists(file));
            Assert.Equal(expectedContent, File.ReadAllText(Path.Combine(Target, "a.txt")));
            Assert.Equal(expectedFiles.Split(','), Directory.GetFiles(Target).Select(Path.GetFileName).OrderBy(n => n));
        }

        /// <summary>
        /// Copying onto the file's own path: AddNumber adds "a (2).txt" beside it. Overwrite must
        /// leave the original's text, "content" (what MakeFile writes when given none), intact.
        /// </summary>
        [Theory]
        [InlineData(TargetFileExistsHandling.AddNumber, "a (2).txt,a.txt")]
        [InlineData(TargetFileExistsHandling.Overwrite, "a.txt")]
        public void CopyFileIntoItsOwnFolder(TargetFileExistsHandling handling, string expectedFiles)
        {
            string file = MakeFile("a.txt");
            Run(file, new CopyFile { TargetDirectory = Watched, TargetFileExists = handling });
            Assert.Equal(expectedFiles.Split(','), Directory.GetFiles(Watched).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("content", File.ReadAllText(file));
        }

        /// <summary>
        /// With no TargetDirectory, exactly one ConfigurationError message comes though two files
        /// are passed. The later DeleteFile leaves a.txt alone, and no folder is created.
        /// </summary>
        [Fact]
        public void ActionWithoutTargetFolderFailsAndStopsTheLaterActions()
        {
            string file = MakeFile("a.txt");
            var reported = new System.Collections.Generic.List<string>();
            EventHandler<string> handler = (s, message) => reported.Add(message);
            // The event is static, so the handler is removed in finally to keep it from hearing
            // other tests.
            Rule.ConfigurationError += handler;
            try
            {
                MakeRule(NameContains(""), new SortInFolders(), new DeleteFile()).RunOnce(new[] { file, MakeFile("b.txt") }).Wait();
            }
            finally
            {
                Rule.ConfigurationError -= handler;
            }
            Assert.Equal(new[] { "No target folder is set" }, reported);
            Assert.True(File.Exists(file));
            Assert.Empty(Directory.GetDirectories(Path.GetDirectoryName(file)));
        }

        /// <summary>
        /// True points the later RenameFile at the copy in Target; false leaves it on the original
        /// in Watched. The rename keeps the extension, so "renamed" gives renamed.txt.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CopyFileFollowTargetFileDecidesWhatLaterActionsActOn(bool follow)
        {
            string file = MakeFile("a.txt");
            Run(file, new CopyFile { TargetDirectory = Target, FollowTargetFile = follow }, new RenameFile { To = "renamed" });
            Assert.Equal(follow, File.Exists(Path.Combine(Target, "renamed.txt")));
            Assert.Equal(!follow, File.Exists(Path.Combine(Watched, "renamed.txt")));
        }

        [Fact]
        public void MoveFileKeepsSubfoldersAndRemovesEmptyFolder()
        {
            string file = MakeFile(Path.Combine("sub", "deeper", "a.txt"));
            // The extension token resolves without its dot, giving Target/txt, and the path below
            // Watched is kept: Target/txt/sub/deeper/a.txt. RemoveEmptyFolder deletes the emptied
            // sub chain but not the watched folder itself.
            Run(file, new MoveFile { TargetDirectory = Path.Combine(Target, Token(PredefinedVariables.FileExtensionId)), MaintainSubfolderStructure = true, RemoveEmptyFolder = true });
            Assert.True(File.Exists(Path.Combine(Target, "txt", "sub", "deeper", "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(Watched, "sub")));
            Assert.True(Directory.Exists(Watched));
        }

        [Fact]
        public void RenameFileReplacesTokensAndKeepsExtension()
        {
            string file = MakeFile("photo.jpg");
            // The rename gives "Image - photo.jpg": the type is Image, the name comes without its
            // extension, and the extension is kept. ChangeExtension then swaps .jpg for .jpeg.
            Run(file, new RenameFile { To = Token(PredefinedVariables.FileTypeId) + " - " + Token(PredefinedVariables.FileNameId) }, new ChangeExtension { Extension = ".jpeg" });
            Assert.Equal(new[] { "Image - photo.jpeg" }, Directory.GetFiles(Watched).Select(Path.GetFileName));
        }

        [Fact]
        public void DeleteFileRemovesFileAndEmptyFolder()
        {
            string file = MakeFile(Path.Combine("sub", "a.txt"));
            // RemoveEmptyFolder also takes the emptied sub folder, leaving Watched with no
            // entries.
            Run(file, new DeleteFile { RemoveEmptyFolder = true }, new WriteMessageToLog { Message = "never" });
            Assert.Empty(Directory.GetFileSystemEntries(Watched));
        }

        [Fact]
        public void ExtractUnpacksZipAndOtherArchives()
        {
            string zip = Path.Combine(Watched, "pack.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("inner/x.txt").Open())) writer.Write("x");
            }
            string tar = Path.Combine(Watched, "pack.tar");
            using (var stream = File.Create(tar))
            using (var writer = SharpCompress.Writers.WriterFactory.Open(stream, SharpCompress.Common.ArchiveType.Tar, new SharpCompress.Writers.WriterOptions(SharpCompress.Common.CompressionType.None)))
            {
                writer.Write("y.txt", new MemoryStream(new byte[] { 121 }), DateTime.Now);
            }
            string tarGz = Path.Combine(Watched, "other.tar.gz");
            using (var stream = File.Create(tarGz))
            using (var writer = SharpCompress.Writers.WriterFactory.Open(stream, SharpCompress.Common.ArchiveType.Tar, new SharpCompress.Writers.WriterOptions(SharpCompress.Common.CompressionType.GZip)))
            {
                writer.Write("z.txt", new MemoryStream(new byte[] { 122 }), DateTime.Now);
            }
            // Each archive unpacks into a folder named after it minus its last extension, and
            // DeleteFile then removes the zip itself. pack.tar also wants pack, now taken, so it
            // gets "pack (2)"; other.tar.gz loses only .gz.
            Run(zip, new Extract(), new DeleteFile());
            Run(tar, new Extract());
            Run(tarGz, new Extract());
            Assert.Equal("x", File.ReadAllText(Path.Combine(Watched, "pack", "inner", "x.txt")));
            Assert.False(File.Exists(zip));
            Assert.Equal("y", File.ReadAllText(Path.Combine(Watched, "pack (2)", "y.txt")));
            Assert.Equal("z", File.ReadAllText(Path.Combine(Watched, "other.tar", "z.txt")));
        }

        [Fact]
        public void AddToZipKeepsSubfoldersAndNumbersExistingEntries()
        {
            string zip = Path.Combine(Target, "archive.zip");
            var action = new AddToZip { TargetZipFile = zip, MaintainSubfolderStructure = true, TargetFileExists = TargetFileExistsHandling.AddNumber };
            Run(MakeFile(Path.Combine("sub", "a.txt")), action);
            // The second run finds sub/a.txt already in the zip, so AddNumber stores the file as
            // sub/a (2).txt.
            Run(MakeFile(Path.Combine("sub", "a.txt"), "second"), action);
            using (var archive = ZipFile.OpenRead(zip))
            {
                Assert.Equal(new[] { "sub/a (2).txt", "sub/a.txt" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
            }
        }

        [Theory]
        [InlineData(SortType.Month, "2022-03")]
        [InlineData(SortType.Day, "2022-03-04")]
        [InlineData(SortType.Filetype, "Audio")]
        public void SortInFoldersBySortType(SortType sortType, string folder)
        {
            string file = MakeFile("song.mp3");
            // The file's creation time is the present, so the 2022 folders show that the date
            // comes from the last write time: Month gives 2022-03, Day gives 2022-03-04, and
            // Filetype puts .mp3 under Audio.
            File.SetLastWriteTime(file, new DateTime(2022, 3, 4, 12, 0, 0));
            Run(file, new SortInFolders { SortType = sortType, TargetDirectory = Target });
            Assert.True(File.Exists(Path.Combine(Target, folder, "song.mp3")));
        }

        [Fact]
        public void RunCommandRunsInShellWithTokens()
        {
            string file = MakeFile("cmd.txt");
            string output = Path.Combine(Watched, "out.log");
            // The > redirection needs a shell. The name token becomes "cmd", and Trim drops the
            // line end that echo writes.
            Run(file, new RunCommand { Command = "echo " + Token(PredefinedVariables.FileNameId) + " > \"" + output + "\"" });
            Assert.Equal("cmd", File.ReadAllText(output).Trim());
        }

        [Fact]
        public void NotifyMeRaisesNotificationAndLogs()
        {
            NotificationEventArgs received = null;
            EventHandler<NotificationEventArgs> handler = (s, e) => received = e;
            NotifyMe.Notification += handler;
            try
            {
                Run(MakeFile("n.txt"), new NotifyMe { Message = "Got " + Token(PredefinedVariables.FileNameId) }, new WriteMessageToLog { Message = "Logged " + Token(PredefinedVariables.FileExtensionId) });
                // An empty message raises no notification; had it done so, received would end with
                // an empty Message instead of "Got n".
                Run(MakeFile("empty.txt"), new NotifyMe { Message = "" });
            }
            finally
            {
                NotifyMe.Notification -= handler;
            }
            Assert.Equal("Got n", received.Message);
            // The OR filter matches the WriteMessageToLog entry and the entry NotifyMe logs for
            // its own message, hence 2.
            var found = new LiteDbLogQuery(new LiteDbLogQueryFilter { Message = "Logged txt OR Got n" }, 100, Controller.RuleDescriptions.GetRuleDescriptions());
            Assert.Equal(2, found.Count);
        }
    }
}
