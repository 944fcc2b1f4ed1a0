/*
 * Base for the engine tests. Each test instance gets its own temporary root with a watched folder
 * and a Controller whose configuration lives under root/config. The configuration path goes
 * through a process-wide environment variable set before the Controller is made. That shared
 * variable is why the assembly attribute turns off parallel test runs. The helpers build files,
 * variable tokens and rules the way the editor does, and WaitFor polls for results of the
 * background watching.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FileJugglerCore;
using FileJugglerCore.Conditions;
using FileJugglerCore.Monitor;
using FileJugglerCore.Variables;
using Xunit;
using Action = FileJugglerCore.Actions.Action;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileJugglerCore.Tests
{
    /// <summary>A Controller on a fresh temporary configuration folder, with a folder for files.</summary>
    public abstract class EngineTestBase : IDisposable
    {
        protected readonly string Root;
        protected readonly string Watched;
        protected readonly Controller Controller;

        protected EngineTestBase()
        {
            Root = Path.Combine(Path.GetTempPath(), "fj-" + Guid.NewGuid().ToString("N"));
            Watched = Path.Combine(Root, "watched");
            Directory.CreateDirectory(Watched);
            // Must be set before the Controller is made, so that it loads and saves in this test's
            // fresh folder.
            Environment.SetEnvironmentVariable(CoreConfig.ConfigurationPathVariable, Path.Combine(Root, "config"));
            Controller = new Controller();
        }

        public void Dispose()
        {
            // Stops any rules a test started, so watchers do not outlive the test.
            Controller.Stop();
        }

        /// <summary>
        /// Creates any sub-folders in the relative path and returns the full path of the written
        /// file.
        /// </summary>
        protected string MakeFile(string relativePath, string content = "content")
        {
            string path = Path.Combine(Watched, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// A variable id between pipes is how text such as search text, target folders and new
        /// names refers to a variable.
        /// </summary>
        protected static string Token(Guid variableId) => "|" + variableId + "|";

        /// <summary>
        /// The first variable of that type among the controller's variables, used as a template or
        /// predefined variable.
        /// </summary>
        protected Variable VariableOf<T>() where T : Variable => Controller.Variables.OfType<T>().First();

        /// <summary>A rule as the editor builds it: new-rule defaults, a watched folder, a condition list and actions.</summary>
        protected Rule MakeRule(Condition condition, params Action[] actions)
        {
            var rule = new Rule();
            // The defaults give the rule its condition list. The cast below relies on that.
            rule.SetNewRuleDefaults();
            rule.WatchDirectories.Add(new WatchDirectory { Path = Watched, WatchSubDirs = true });
            ((ConditionList)rule.Condition).Conditions.Add(condition);
            rule.Actions.AddRange(actions);
            Controller.RuleItems.Add(rule);
            // The rule is added to the controller's items before it is linked to the controller.
            rule.SetController(Controller);
            return rule;
        }

        protected static TextVariableCondition NameContains(string text) => new TextVariableCondition
        {
            VariableId = PredefinedVariables.FileNameId,
            ExpressionType = TextSearchExpressionType.CaseInsensitiveContainsString,
            SearchText = text,
        };

        /// <summary>
        /// Checks every 100 ms until done or the time runs out, then asserts done once more so a
        /// timeout fails the test.
        /// </summary>
        protected static void WaitFor(Func<bool> done, int seconds = 15)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end) Thread.Sleep(100);
            Assert.True(done(), "timed out");
        }
    }
}
