using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using FileJugglerCore.CustomCollections;
using FileJugglerCore.ExceptionReporting;
using FileJugglerCore.Log;
using FileJugglerCore.State.LiteDb;
using FileJugglerCore.State.LiteDb.Controller;
using FileJugglerCore.State.LiteDb.RuleDescriptions;
using FileJugglerCore.Variables;
using LiteDB;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace FileJugglerCore
{
    /// <summary>
    /// Holds the configuration (rule tree and variables) loaded from the database in the configuration
    /// folder, saves, exports and imports it, keeps the log, and starts and stops the enabled rules.
    /// </summary>
    public class Controller
    {
        private const string RuleItemsCollection = "ruleitems";
        private const string VariablesCollection = "variables";

        private readonly LiteDatabase database;
        private readonly LoggingLevelSwitch levelSwitch = new LoggingLevelSwitch();
        private readonly LiteDbRuleDescriptions ruleDescriptions;
        private readonly object runLock = new object();
        private readonly List<Rule> startedRules = new List<Rule>();
        private bool running;

        public Controller()
        {
            database = LiteDbDatabase.Current;
            ControllerState = new LiteDbControllerState(database);

            void SetLevel() => levelSwitch.MinimumLevel = ControllerState.LogSettings.LogDebug ? LogEventLevel.Debug : LogEventLevel.Information;
            SetLevel();
            ControllerState.LogSettings.Changed += (s, e) => SetLevel();
            var serilogLogger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(levelSwitch)
                .WriteTo.Sink(new LiteDbSink(database))
                .CreateLogger();
            Serilog.Log.Logger = serilogLogger;
            Logger = new FileJugglerLogger(serilogLogger, new ExceptionReporter());
            LogStats = new LogStats(database, LiteDbDatabase.CurrentFile);
            ruleDescriptions = new LiteDbRuleDescriptions(database);

            Variables = PredefinedVariables.Create();
            Variables.AddRange(Load<Variable>(VariablesCollection));
            RuleItems = new AsyncObservableCollection<RuleItem>();
            foreach (var item in Load<RuleItem>(RuleItemsCollection)) RuleItems.Add(item);
            SetControllerOnRules();
        }

        private List<T> Load<T>(string collection)
        {
            return database.GetCollection(collection).FindAll().OrderBy(d => d["_id"].AsInt32)
                .Select(d => (T)database.Mapper.Deserialize(typeof(T), d["item"])).ToList();
        }

        /// <summary>Replaces the documents of the collection by the items, in order.</summary>
        private void Store<T>(string collection, IEnumerable<T> items)
        {
            var documents = database.GetCollection(collection);
            documents.DeleteAll();
            documents.InsertBulk(items.Select((item, index) => new BsonDocument
            {
                ["_id"] = index,
                ["item"] = database.Mapper.Serialize(typeof(T), item),
            }));
        }

        private IEnumerable<Variable> UserVariables => Variables.ToArray().Where(v => v.Type == VariableType.User);

        public AsyncObservableCollection<RuleItem> RuleItems { get; }

        /// <summary>Every rule, also those in groups.</summary>
        public IEnumerable<Rule> Rules => RuleIterator.GetRules(RuleItems, false);

        public IEnumerable<Rule> EnabledRules => RuleIterator.GetRules(RuleItems, true);

        /// <summary>The predefined variables, the templates for user variables and the user's own variables.</summary>
        public List<Variable> Variables { get; }

        public ControllerStatus Status { get; } = new ControllerStatus();
        public IFileJugglerLogger Logger { get; }
        public LogStats LogStats { get; }
        public IRuleDescriptionsEnumerator RuleDescriptions => ruleDescriptions;
        public LiteDbControllerState ControllerState { get; }

        /// <summary>The Evernote auth token saved by LiteDbEvernoteState.SaveAuthToken; null when none is saved.</summary>
        public static string EvernoteAuthToken => new LiteDbEvernoteState(LiteDbDatabase.Current).AuthToken;

        /// <summary>Raised after SaveConfiguration, possibly off the UI thread.</summary>
        public event EventHandler ConfigurationSaved;

        /// <summary>Raised by PurgeLog on the caller's thread.</summary>
        public event EventHandler LogPurged;

        /// <summary>Starts the enabled rules, after purging old log entries when that is set.</summary>
        public void Start()
        {
            PurgeLog();
            lock (runLock)
            {
                running = true;
                StartRules();
            }
        }

        public void Stop()
        {
            lock (runLock)
            {
                running = false;
                StopRules();
                Status.ActivityStatusMessage = "Rules are stopped";
            }
        }

        private void StartRules()
        {
            SetControllerOnRules();
            StopRules();
            startedRules.AddRange(EnabledRules);
            foreach (var rule in startedRules) rule.Start();
            int count = startedRules.Count;
            RunningMessage = count == 1 ? "1 rule is running" : count + " rules are running";
            Status.ActivityStatusMessage = RunningMessage;
        }

        /// <summary>The status text while the rules wait for files.</summary>
        internal string RunningMessage { get; private set; }

        /// <summary>Stops the rules started last, also those since removed from the rule tree.</summary>
        private void StopRules()
        {
            foreach (var rule in startedRules) rule.Stop();
            startedRules.Clear();
        }

        private void SetControllerOnRules()
        {
            foreach (var rule in Rules) rule.SetController(this);
        }

        /// <summary>
        /// Saves the rule tree and the user's variables, stores the rule descriptions for the log,
        /// restarts the rules when they run, and raises ConfigurationSaved.
        /// </summary>
        public void SaveConfiguration()
        {
            lock (runLock)
            {
                database.BeginTrans();
                Store(RuleItemsCollection, RuleItems.ToList());
                Store(VariablesCollection, UserVariables);
                database.Commit();

                ruleDescriptions.Update(Rules);
                if (running) StartRules();
                else SetControllerOnRules();
            }
            ConfigurationSaved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Writes the rule tree and the user's variables to an XML file.</summary>
        public void ExportConfiguration(string path)
        {
            var root = new XElement("FileJugglerConfiguration");
            foreach (var item in RuleItems.ToList())
            {
                root.Add(new XElement("RuleItem", JsonSerializer.Serialize(database.Mapper.Serialize(typeof(RuleItem), item))));
            }
            foreach (var variable in UserVariables)
            {
                root.Add(new XElement("Variable", JsonSerializer.Serialize(database.Mapper.Serialize(typeof(Variable), variable))));
            }
            new XDocument(root).Save(path);
        }

        /// <summary>
        /// Adds the rules (by RuleId) and variables (by Id) of an exported file that the configuration
        /// lacks, saves, and counts what was added. A group is added with those of its rules that are new.
        /// </summary>
        public void ImportConfiguration(string path, out int importedRules, out int importedVariables)
        {
            var root = XDocument.Load(path).Root;
            importedVariables = 0;
            foreach (var element in root.Elements("Variable"))
            {
                var variable = (Variable)database.Mapper.Deserialize(typeof(Variable), JsonSerializer.Deserialize(element.Value));
                if (Variables.Any(v => v.Id == variable.Id)) continue;
                Variables.Add(variable);
                importedVariables++;
            }

            var existing = new HashSet<Guid>(Rules.Select(r => r.RuleId));
            importedRules = 0;
            foreach (var element in root.Elements("RuleItem"))
            {
                var item = (RuleItem)database.Mapper.Deserialize(typeof(RuleItem), JsonSerializer.Deserialize(element.Value));
                int added = RemoveExistingRules(item, existing);
                if (added == 0) continue;
                RuleItems.Add(item);
                importedRules += added;
            }

            if (importedRules > 0 || importedVariables > 0) SaveConfiguration();
        }

        /// <summary>Removes from a group the rules already present; returns the number of new rules left in the item.</summary>
        private static int RemoveExistingRules(RuleItem item, HashSet<Guid> existing)
        {
            if (item is Rule rule)
            {
                return existing.Add(rule.RuleId) ? 1 : 0;
            }
            var group = (RuleGroup)item;
            int count = 0;
            foreach (var child in group.Rules.ToList())
            {
                int added = RemoveExistingRules(child, existing);
                if (added == 0) group.Rules.Remove(child);
                count += added;
            }
            return count;
        }

        /// <summary>Deletes log entries older than the set number of days when purging is on, then raises LogPurged.</summary>
        public void PurgeLog()
        {
            var settings = ControllerState.LogSettings;
            if (settings.PurgeLog)
            {
                var log = database.GetCollection(LiteDbSink.CollectionName);
                int deleted = log.DeleteMany(BsonExpression.Create("_t < @0", new BsonValue(DateTime.Now.AddDays(-settings.LogPurgeAfterDays))));
                if (deleted > 0) Logger.Information("Purged {count} log entries older than {days} days", deleted, settings.LogPurgeAfterDays);
            }
            LogPurged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The variables the rule's conditions and actions refer to.</summary>
        public IEnumerable<VariableUsage> GetUsedVariables(Rule rule)
        {
            var ids = new HashSet<Guid>(rule.GetUsedVariableIds());
            return Variables.ToArray().Where(v => ids.Contains(v.Id)).Select(v => new VariableUsage(v)).ToList();
        }
    }
}
