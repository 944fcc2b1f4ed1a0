/*
 * Exercises the Controller against a fresh configuration folder for each test. It covers saving,
 * reloading, export and import of rules and variables, and rules watching real folders. It also
 * covers each rule's record of processed files, log queries and purging, and persisted controller
 * state. A new Controller made during a test reads the same folder, because the configuration path
 * comes from the environment variable the base class set. The tests call SaveConfiguration before
 * Start and again after changing rules. The saved configuration decides which rules run, as
 * RuleRemovedOrDisabledStopsWhenSaved shows.
 */
using System;
using System.IO;
using System.Linq;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Log;
using FileJugglerCore.Monitor;
using FileJugglerCore.Variables;
using FileJugglerCore.Variables.CustomDateAndTime;
using Xunit;

namespace FileJugglerCore.Tests
{
    public class ControllerTests : EngineTestBase
    {
        /// <summary>
        /// Builds a rule that uses a user variable, plus a group. The user variable is cloned from
        /// the created-date template with the pattern "yyyy". The rule has an any-list of size and
        /// type conditions and a move action whose target folder is that variable's token. The
        /// group holds one inner rule. RuleItems ends up with the rule at index 0 and the group at
        /// index 1, which the tests below rely on.
        /// </summary>
        private Rule MakeConfiguredRule(out CustomDateVariable userVariable)
        {
            userVariable = (CustomDateVariable)VariableOf<CreatedCustomDateVariable>().Clone();
            userVariable.Id = Guid.NewGuid();
            userVariable.Type = VariableType.User;
            userVariable.Title = "My date";
            userVariable.FormatPattern = new System.Collections.Generic.List<string> { "yyyy" };
            Controller.Variables.Add(userVariable);

            var any = new ConditionListAny();
            any.Conditions.Add(new FileSizeVariableCondition { VariableId = PredefinedVariables.FileSizeId, Unit = FileSizeUnit.Mb, Size = 3 });
            any.Conditions.Add(new FileTypeVariableCondition { VariableId = PredefinedVariables.FileTypeId, FileTypeSelected = FileTypes.Video });
            // Using the variable's token as the target folder is what makes the rule count as
            // using the variable in GetUsedVariables and GetRulesUsingVariable.
            var rule = MakeRule(any, new MoveFile { TargetDirectory = Token(userVariable.Id), TargetFileExists = TargetFileExistsHandling.Skip });
            rule.Description = "Configured";
            var group = new RuleGroup { Description = "Group" };
            var inner = new Rule { Description = "Inner", Condition = new ConditionListAll() };
            group.Rules.Add(inner);
            Controller.RuleItems.Add(group);
            return rule;
        }

        [Fact]
        public void SavesAndReloadsRulesAndVariables()
        {
            var rule = MakeConfiguredRule(out var userVariable);
            bool saved = false;
            Controller.ConfigurationSaved += (s, e) => saved = true;
            Controller.SaveConfiguration();
            Assert.True(saved);

            // The environment variable still points at this test's folder, so this controller
            // loads what was just saved.
            var reloaded = new Controller();
            var loadedRule = (Rule)reloaded.RuleItems[0];
            Assert.Equal(rule.RuleId, loadedRule.RuleId);
            Assert.Equal("Configured", loadedRule.Description);
            Assert.Equal(Watched, loadedRule.WatchDirectories.Single().Path);
            // The saved any-list comes back nested inside the rule's own ConditionListAll, where
            // MakeRule put it.
            var any = (ConditionListAny)((ConditionListAll)loadedRule.Condition).Conditions.Single();
            Assert.Equal(FileSizeUnit.Mb, ((FileSizeVariableCondition)any.Conditions[0]).Unit);
            Assert.Equal(FileTypes.Video, ((FileTypeVariableCondition)any.Conditions[1]).FileTypeSelected);
            var move = (MoveFile)loadedRule.Actions.Single();
            Assert.Equal(TargetFileExistsHandling.Skip, move.TargetFileExists);
            Assert.Equal("Inner", ((RuleGroup)reloaded.RuleItems[1]).Rules.Cast<Rule>().Single().Description);

            var loadedVariable = (CreatedCustomDateVariable)reloaded.Variables.Single(v => v.Id == userVariable.Id);
            Assert.Equal("My date", loadedVariable.Title);
            Assert.Equal(new[] { "yyyy" }, loadedVariable.FormatPattern);
            // Equal counts show that reloading does not add predefined or template variables a
            // second time.
            Assert.Equal(Controller.Variables.Count, reloaded.Variables.Count);
            Assert.Contains(reloaded.GetUsedVariables(loadedRule), u => u.Variable.Id == userVariable.Id);
            // Only the top rule refers to the variable. The inner group rule does not.
            Assert.Equal(new[] { loadedRule }, RuleIterator.GetRulesUsingVariable(reloaded.RuleItems, userVariable.Id));
            // Descriptions are keyed by RuleId and include rules nested in groups.
            Assert.Equal("Inner", reloaded.RuleDescriptions.GetRuleDescriptions()[((Rule)group(reloaded).Rules[0]).RuleId]);
        }

        private static RuleGroup group(Controller controller) => (RuleGroup)controller.RuleItems[1];

        [Fact]
        public void ExportAndImportAddOnlyWhatIsMissing()
        {
            var rule = MakeConfiguredRule(out var userVariable);
            string export = Path.Combine(Root, "export.xml");
            // Importing a file that holds only what this controller already has adds no rules and
            // no variables.
            Controller.ExportConfiguration(export);

            Controller.ImportConfiguration(export, out int rules, out int variables);
            Assert.Equal((0, 0), (rules, variables));

            // Another configuration lacks the variable, the top rule and one of two group rules.
            Environment.SetEnvironmentVariable(CoreConfig.ConfigurationPathVariable, Path.Combine(Root, "other"));
            var other = new Controller();
            // The clone of the inner group rule is given to the other controller before import.
            // The import then counts only the top rule and "Second" as new (2), plus the user
            // variable (1).
            var kept = (Rule)((RuleGroup)Controller.RuleItems[1]).Rules[0].Clone();
            ((RuleGroup)Controller.RuleItems[1]).Rules.Add(new Rule { Description = "Second" });
            Controller.ExportConfiguration(export);
            other.RuleItems.Add(kept);

            other.ImportConfiguration(export, out rules, out variables);
            Assert.Equal((2, 1), (rules, variables));
            // Rules reaches into groups: the kept clone, the imported top rule and "Second" make
            // three.
            Assert.Equal(3, other.Rules.Count());
            // The imported group holds only the rule the other controller lacked.
            Assert.Equal(new[] { "Second" }, ((RuleGroup)other.RuleItems.Last()).Rules.Select(r => r.Description));
            Assert.IsType<MoveFile>(other.Rules.Single(r => r.RuleId == rule.RuleId).Actions.Single());

            other.ImportConfiguration(export, out rules, out variables);
            Assert.Equal((0, 0), (rules, variables));
            // A fresh controller on the other folder also sees three rules, so the import saved
            // its result.
            Assert.Equal(3, new Controller().Rules.Count());
        }

        /// <summary>
        /// The same drop-and-move flow is run with both interval settings of the watched folder.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void EnabledRuleProcessesFileDroppedIntoWatchedFolder(int interval)
        {
            string target = Path.Combine(Root, "target");
            var rule = MakeRule(NameContains("drop"), new MoveFile { TargetDirectory = target });
            rule.WatchDirectories[0].Interval = interval;
            // A second rule on the same folder would delete the file if it ran. Being disabled, it
            // is left out of the running count and the file reaches the target.
            var disabled = MakeRule(NameContains("drop"), new DeleteFile());
            disabled.Enabled = false;
            Controller.SaveConfiguration();
            string processed = null;
            rule.FileProcessed += (s, e) => processed = e.FilePath;
            Controller.Start();
            Assert.Equal("1 rule is running", Controller.Status.ActivityStatusMessage);

            // The file lies in a sub-folder and is found because MakeRule sets WatchSubDirs.
            string file = MakeFile(Path.Combine("sub", "drop.txt"));
            MakeFile("other.txt");
            WaitFor(() => File.Exists(Path.Combine(target, "drop.txt")));
            WaitFor(() => processed == file);
            Assert.True(File.Exists(Path.Combine(Watched, "other.txt")));
            Assert.Equal(2, rule.Status.FilesProcessed); // where the file was found and where the move left it
            Controller.Stop();
            Assert.Equal(RuleActivityStatus.Stopped, rule.Status.ActivityStatus);
        }

        /// <summary>
        /// Only the rule whose watched folder does not exist raises the static
        /// Rule.ConfigurationError, with itself as sender. The handler is removed in finally
        /// because a static event would keep it for later tests.
        /// </summary>
        [Fact]
        public void RuleWithMissingWatchedFolderReportsConfigurationError()
        {
            var missing = MakeRule(NameContains("x"), new DeleteFile());
            missing.WatchDirectories[0].Path = Path.Combine(Root, "missing");
            MakeRule(NameContains("x"), new DeleteFile());
            Controller.SaveConfiguration();
            var reported = new System.Collections.Generic.List<object>();
            EventHandler<string> handler = (s, message) => reported.Add(s);
            Rule.ConfigurationError += handler;
            try
            {
                Controller.Start();
            }
            finally
            {
                Rule.ConfigurationError -= handler;
            }
            Assert.Same(missing, Assert.Single(reported));
        }

        /// <summary>
        /// After Start, one rule is removed and the other disabled. Saving then leaves no rule
        /// running, and a matching file is still there 1.5 seconds later.
        /// </summary>
        [Fact]
        public void RuleRemovedOrDisabledStopsWhenSaved()
        {
            var removed = MakeRule(NameContains("x"), new DeleteFile());
            var disabled = MakeRule(NameContains("x"), new DeleteFile());
            Controller.SaveConfiguration();
            Controller.Start();
            Controller.RuleItems.Remove(removed);
            disabled.Enabled = false;
            Controller.SaveConfiguration();
            Assert.Equal("0 rules are running", Controller.Status.ActivityStatusMessage);
            string file = MakeFile("x.txt");
            System.Threading.Thread.Sleep(1500);
            Assert.True(File.Exists(file));
        }

        /// <summary>
        /// The copy action numbers duplicates, so each extra processing leaves one more file in the
        /// target. The number of files therefore counts how often the rule ran.
        /// </summary>
        [Fact]
        public void ProcessedFileIsSkippedUntilItChangesOrIsMarkedUnprocessed()
        {
            string target = Path.Combine(Root, "target");
            string file = MakeFile("keep.txt");
            var rule = MakeRule(NameContains("keep"), new CopyFile { TargetDirectory = target, TargetFileExists = TargetFileExistsHandling.AddNumber });
            Controller.SaveConfiguration();
            int count = 0;
            rule.FileProcessed += (s, e) => count++;
            // Builds file information with no used variables, just for asking the rule's state
            // about this file.
            Func<RuleFileInformation> info = () => new RuleFileInformation(new FileInfo(file), null, Controller.Logger);

            Controller.Start();
            WaitFor(() => count == 1);
            Assert.True(rule.State.ShouldIgnoreFile(info()));
            // After a restart the file is still recognized as processed, so no second copy
            // appears.
            Controller.Stop();
            Controller.Start();
            System.Threading.Thread.Sleep(1000);
            Assert.Single(Directory.GetFiles(target));

            Controller.Stop();
            // A different write time makes the recorded entry no longer apply to the file.
            File.SetLastWriteTime(file, DateTime.Now.AddMinutes(-5));
            Assert.False(rule.State.ShouldIgnoreFile(info()));
            // AddFile records the file again with its current time, and RemoveFile then drops it.
            // Processing on the next start is therefore caused by RemoveFile alone, and it yields
            // the second copy.
            rule.State.AddFile(info());
            rule.State.RemoveFile(file);
            Controller.Start();
            WaitFor(() => count == 2);
            Assert.Equal(2, Directory.GetFiles(target).Length);
            rule.State.ClearFiles();
            Assert.Equal(0, rule.State.Count);
        }

        /// <summary>
        /// The new name "invoice-done" still contains "invoice". The wait after the rename shows
        /// the renamed file is not picked up and renamed again.
        /// </summary>
        [Fact]
        public void RenamedFileIsNotProcessedAgain()
        {
            MakeFile("invoice.txt");
            var rule = MakeRule(NameContains("invoice"), new RenameFile { To = Token(PredefinedVariables.FileNameId) + "-done" });
            rule.WatchDirectories[0].Interval = 1;
            Controller.SaveConfiguration();
            Controller.Start();
            WaitFor(() => File.Exists(Path.Combine(Watched, "invoice-done.txt")));
            System.Threading.Thread.Sleep(2500);
            Assert.Equal(new[] { "invoice-done.txt" }, Directory.GetFiles(Watched).Select(Path.GetFileName));
        }

        [Fact]
        public async System.Threading.Tasks.Task LogEntriesAreFoundByTextAndRuleAndPurged()
        {
            // An empty search text is contained in every name, so both rules match any file.
            // RunOnce processes the given files directly, without watching.
            var rule = MakeRule(NameContains(""), new WriteMessageToLog { Message = "Hello " + Token(PredefinedVariables.FileNameId) });
            rule.Description = "Greeter";
            var other = MakeRule(NameContains(""), new WriteMessageToLog { Message = "Bye" });
            other.Description = "Leaver";
            Controller.SaveConfiguration();
            await rule.RunOnce(new[] { MakeFile("world.txt") });
            await other.RunOnce(new[] { MakeFile("moon.txt") });
            var descriptions = Controller.RuleDescriptions.GetRuleDescriptions();

            // The query text differs in case from the logged "Hello world", which is built from
            // the name without ".txt", and still finds exactly one entry.
            var byText = new LiteDbLogQuery(new LiteDbLogQueryFilter { Message = "hello WORLD" }, 100, descriptions);
            var document = byText.GetResults(0, 10).Single();
            Assert.Equal("{message}", document["_mt"].AsString);
            Assert.Equal("Information", document["_l"].AsString);
            Assert.Equal(rule.RuleId.ToString(), document["rule"].AsString);
            Assert.EndsWith("world.txt", document["file"].AsString);
            Assert.True(document["_t"].IsDateTime);

            // "Greeter" is a rule description, not message text. The descriptions map passed in
            // lets the filter find entries logged for that rule.
            var byRule = new LiteDbLogQuery(new LiteDbLogQueryFilter { Message = "Greeter", OrderDescending = true }, 100, descriptions);
            Assert.True(byRule.Count >= 2);
            Assert.All(byRule.GetResults(0, 100), d => Assert.Equal(rule.RuleId.ToString(), d["rule"].AsString));
            Assert.Equal("{message}", byRule.GetResults(0, 1)[0]["_mt"].AsString);
            // "OR" finds the union of the two rule filters, so its count is the sum of both.
            var both = new LiteDbLogQuery(new LiteDbLogQueryFilter { Message = "Greeter OR Leaver" }, 100, descriptions);
            Assert.Equal(byRule.Count + new LiteDbLogQuery(new LiteDbLogQueryFilter { Message = "Leaver" }, 100, descriptions).Count, both.Count);
            // The second constructor argument caps the count: "Greeter" finds at least two entries
            // but reports 2 here.
            Assert.Equal(2, new LiteDbLogQuery(new LiteDbLogQueryFilter { Message = "Greeter" }, 2, descriptions).Count);

            // Reported exceptions are written to the same log as Error entries, with the exception
            // text kept in "_x".
            new FileJugglerCore.ExceptionReporting.ExceptionReporter().ReportException(new InvalidOperationException("Broken thing"), false, false);
            var report = new LiteDbLogQuery(new LiteDbLogQueryFilter { Message = "broken thing" }, 100, descriptions).GetResults(0, 1).Single();
            Assert.Equal("Error", report["_l"].AsString);
            Assert.Contains("InvalidOperationException", report["_x"].AsString);

            int all = Controller.LogStats.RecordCount;
            // The negative day count is chosen so that entries written moments ago fall under the
            // purge. The test asserts only that the record count drops and that LogPurged fires.
            Controller.ControllerState.LogSettings.PurgeLog = true;
            Controller.ControllerState.LogSettings.LogPurgeAfterDays = -1;
            bool purged = false;
            Controller.LogPurged += (s, e) => purged = true;
            Controller.PurgeLog();
            Assert.True(purged);
            Assert.True(Controller.LogStats.RecordCount < all);
            // The changed log setting is read back by a new controller.
            Assert.Equal(-1, new Controller().ControllerState.LogSettings.LogPurgeAfterDays);
        }

        /// <summary>
        /// The setters and collection changes of controller state are stored without an explicit
        /// save, as the reload below shows. This includes removing an ignored build.
        /// </summary>
        [Fact]
        public void StatePersistsThroughSetters()
        {
            var state = Controller.ControllerState;
            state.Updates.IgnoreBuilds.Add("2.1.5");
            state.Updates.IgnoreBuilds.Add("2.1.6");
            state.Updates.IgnoreBuilds.Remove("2.1.5");
            state.Updates.LatestBuild = "2.1.6";
            state.Incentives.FeedbackLicenseShowCount++;
            state.Messages.RulesAreStillRunningMessageshown = true;

            var reloaded = new Controller().ControllerState;
            Assert.Equal(new[] { "2.1.6" }, reloaded.Updates.IgnoreBuilds);
            Assert.Equal("2.1.6", reloaded.Updates.LatestBuild);
            Assert.Equal(1, reloaded.Incentives.FeedbackLicenseShowCount);
            Assert.True(reloaded.Messages.RulesAreStillRunningMessageshown);
        }
    }
}
