/*
 * Runs one file rule. Start creates a queue, one long-running consumer task, and a
 * DirectoryMonitor for each watched folder whose callback enqueues the paths it finds. The
 * consumer takes files one at a time, waits until each can be read, and passes it to ProcessFile.
 * ProcessFile skips files the state already holds or that failed the condition at the same write
 * time, evaluates Condition, chains the Actions through the path each one returns, and records the
 * result in State. RunOnce calls ProcessFile directly without those state checks. SetController
 * must be called before any of these, because Logger and ProcessFile use the controller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FileJugglerCore.Conditions;
using FileJugglerCore.Log;
using FileJugglerCore.Monitor;
using FileJugglerCore.State;
using LiteDB;
using Action = FileJugglerCore.Actions.Action;

namespace FileJugglerCore
{
    /// <summary>
    /// Watches folders, tests each new or changed file against Condition and runs Actions on it in order.
    /// </summary>
    public class Rule : RuleItem
    {
        /// <summary>
        /// Set through SetController. Logger, ProcessFile and RunOnce dereference it.
        /// </summary>
        private Controller controller;
        private RuleState state;
        private RuleStatus status;
        /// <summary>
        /// Null means the rule is not running. Stop uses it as its only running flag.
        /// </summary>
        private List<DirectoryMonitor> monitors;
        /// <summary>
        /// Replaced on each Start. The consumer and the monitor callbacks of a start hold their own
        /// reference to it.
        /// </summary>
        private BlockingCollection<QueuedFile> queue;
        /// <summary>
        /// Paths now waiting in the queue, compared case-insensitively, so repeated events for a
        /// file that is still waiting add it only once.
        /// </summary>
        private ConcurrentDictionary<string, bool> queued;
        /// <summary>
        /// Path mapped to the LastWriteTime ticks of the version that last failed the condition.
        /// </summary>
        private ConcurrentDictionary<string, long> notMatching;
        private CancellationTokenSource stopping;
        /// <summary>
        /// 0 or 1. It is switched with Interlocked so that ConfigurationError is raised once per
        /// Start, even when several threads report at the same time.
        /// </summary>
        private int configurationErrorReported;

        public Guid RuleId { get; set; } = Guid.NewGuid();
        public bool Enabled { get; set; }
        public List<WatchDirectory> WatchDirectories { get; set; } = new List<WatchDirectory>();
        public Condition Condition { get; set; }
        public List<Action> Actions { get; set; } = new List<Action>();

        /// <summary>
        /// Created on first use and kept out of the stored document by BsonIgnore. Clone clears it
        /// so that a copy builds its own.
        /// </summary>
        [BsonIgnore]
        public RuleState State => state ?? (state = new RuleState(this));

        [BsonIgnore]
        public RuleStatus Status => status ?? (status = new RuleStatus(this));

        /// <summary>
        /// Raised, with the rule as sender, when a setting keeps the rule from working (a watched folder that
        /// does not exist, an action without its setting): once per start of the rule, possibly off the UI thread.
        /// </summary>
        public static event EventHandler<string> ConfigurationError;

        /// <summary>Raised on the processing thread after a file was processed.</summary>
        public event EventHandler<FileProcessEventArgs> FileProcessed;

        public void SetNewRuleDefaults()
        {
            // The condition starts as a ConditionListAll with no children.
            Description = "New Rule";
            Enabled = true;
            Condition = new ConditionListAll();
        }

        public void SetController(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>A copy with the same RuleId, copied conditions, actions and folders, and no subscribers.</summary>
        public override object Clone()
        {
            // MemberwiseClone shares every field. The runtime fields are therefore cleared, and
            // the folders, condition and actions are copied, so that editing the clone cannot
            // change this rule while it runs. Clearing FileProcessed drops the copied subscribers,
            // because a field-like event is a delegate field.
            var clone = (Rule)MemberwiseClone();
            clone.FileProcessed = null;
            clone.state = null;
            clone.status = null;
            clone.monitors = null;
            clone.queue = null;
            clone.stopping = null;
            clone.WatchDirectories = WatchDirectories.Select(w => w.Clone()).ToList();
            clone.Condition = (Condition)Condition?.Clone();
            clone.Actions = Actions.Select(a => (Action)a.Clone()).ToList();
            return clone;
        }

        /// <summary>
        /// Builds a new logger on each access that tags every entry with the rule id.
        /// </summary>
        private IFileJugglerLogger Logger => controller.Logger.ForContext("rule", RuleId.ToString());

        /// <summary>The ids of the variables this rule's conditions and actions use.</summary>
        public IEnumerable<Guid> GetUsedVariableIds()
        {
            // A HashSet, so an id used in several places is returned once.
            var ids = new HashSet<Guid>();
            AddConditionVariables(Condition, ids);
            foreach (var action in Actions)
            {
                // Every readable string property of every action is scanned for tokens, so any
                // action setting that holds a token counts. Non-string properties are not scanned.
                foreach (var property in action.GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanRead))
                {
                    ids.UnionWith(RuleFileInformation.GetVariableIds((string)property.GetValue(action)));
                }
            }
            return ids;
        }

        /// <summary>
        /// Walks condition lists recursively. C# tests the cases in order, so a
        /// TextVariableCondition is handled by its own case even if it is also a VariableCondition.
        /// Any other condition kind adds nothing.
        /// </summary>
        private static void AddConditionVariables(Condition condition, HashSet<Guid> ids)
        {
            switch (condition)
            {
                case ConditionList list:
                    foreach (var child in list.Conditions) AddConditionVariables(child, ids);
                    break;
                case TextVariableCondition text:
                    ids.Add(text.VariableId);
                    // The second variable counts only when the search compares against another
                    // variable's value.
                    if (text.SearchType == TextSearchType.VariableValue) ids.Add(text.SearchVariableId);
                    ids.UnionWith(RuleFileInformation.GetVariableIds(text.SearchText));
                    break;
                case VariableCondition variableCondition:
                    ids.Add(variableCondition.VariableId);
                    break;
            }
        }

        /// <summary>Runs the rule once on the given files, whether processed before or not.</summary>
        public Task RunOnce(IEnumerable<string> files)
        {
            // The files are listed on the caller's thread, before the task starts, so the sequence
            // is read only once.
            var list = files.ToList();
            return Task.Run(() =>
            {
                foreach (var file in list)
                {
                    // Finds the first watched folder that contains the file. For a folder
                    // "C:\In\", the check trims the separator and appends it again to get
                    // "C:\In\". A file "c:\in\a.txt" then matches, since case is ignored, but
                    // "C:\Inbox\a.txt" does not. When no folder matches, the path passed on is
                    // null.
                    var watchDirectory = WatchDirectories.FirstOrDefault(w => !string.IsNullOrEmpty(w.Path)
                        && Path.GetFullPath(file).StartsWith(Path.GetFullPath(w.Path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
                    // checkState false means processed files are not skipped, non-matching files
                    // are not remembered, and nothing is added to State.
                    ProcessFile(file, watchDirectory?.Path, false);
                }
                // Puts back the controller message that ProcessFile replaced with "processing".
                controller.Status.ActivityStatusMessage = controller.RunningMessage;
            });
        }

        /// <summary>Starts watching the folders: files found are processed one at a time on the rule's own thread.</summary>
        internal void Start()
        {
            // Stopping first means a restart does not leave the old monitors and consumer running.
            Stop();
            queue = new BlockingCollection<QueuedFile>();
            queued = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            notMatching = new ConcurrentDictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            stopping = new CancellationTokenSource();
            configurationErrorReported = 0;
            // Captured locals tie the consumer and the monitor callbacks to this start's queue and
            // token, even after a later Start replaces the fields.
            var currentQueue = queue;
            var token = stopping.Token;
            // LongRunning asks for a dedicated thread, because the consumer blocks while it waits
            // for items and sleeps in WaitUntilReadable.
            Task.Factory.StartNew(() => ProcessQueue(currentQueue, token), TaskCreationOptions.LongRunning);
            // Folders with an empty path get no monitor and are not counted. With three folders,
            // one of them empty, the status reads "Watching 2 folders".
            monitors = WatchDirectories.Where(w => !string.IsNullOrEmpty(w.Path))
                .Select(w => new DirectoryMonitor(w, path => Enqueue(currentQueue, path, w), Logger, ReportConfigurationError)).ToList();
            foreach (var monitor in monitors) monitor.Start();
            Status.SetActivity(RuleActivityStatus.Waiting, "Watching " + monitors.Count + (monitors.Count == 1 ? " folder" : " folders"));
            Logger.Debug("Rule {description} started", Description);
        }

        /// <summary>Stops watching; a file being processed is finished, queued files are dropped.</summary>
        internal void Stop()
        {
            // Disposing the monitors first stops new paths from arriving. Cancelling wakes a
            // consumer that is blocked waiting, and CompleteAdding makes any late Enqueue drop its
            // item. Files still in the queue are not processed.
            if (monitors == null) return;
            foreach (var monitor in monitors) monitor.Dispose();
            monitors = null;
            stopping.Cancel();
            queue.CompleteAdding();
            Status.SetActivity(RuleActivityStatus.Stopped, "Stopped");
        }

        private void Enqueue(BlockingCollection<QueuedFile> target, string path, WatchDirectory watchDirectory)
        {
            // Stop can complete the queue between this check and Add, and the catch below covers
            // that case. TryAdd fails for a path that is already waiting, so no duplicate is
            // queued.
            if (!target.IsAddingCompleted && queued.TryAdd(path, true))
            {
                try
                {
                    target.Add(new QueuedFile { Path = path, WatchDirectory = watchDirectory });
                }
                catch (InvalidOperationException)
                {
                    // The rule stopped meanwhile.
                }
            }
        }

        private void ProcessQueue(BlockingCollection<QueuedFile> source, CancellationToken token)
        {
            try
            {
                // When the token is cancelled, the consuming enumerable throws
                // OperationCanceledException, which the catch below swallows.
                foreach (var file in source.GetConsumingEnumerable(token))
                {
                    // The path is removed before processing, so a change made while the file is
                    // processed queues it again.
                    queued.TryRemove(file.Path, out _);
                    if (!WaitUntilReadable(file.Path)) continue;
                    ProcessFile(file.Path, file.WatchDirectory.Path, true);
                    // The status goes back to idle only once the queue is empty and the rule is
                    // still running.
                    if (source.Count == 0 && !token.IsCancellationRequested)
                    {
                        Status.SetActivity(RuleActivityStatus.Waiting, "Waiting for files");
                        controller.Status.ActivityStatusMessage = controller.RunningMessage;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // The rule was stopped.
            }
        }

        /// <summary>Waits while another program still writes the file; false when it is gone.</summary>
        private static bool WaitUntilReadable(string path)
        {
            // At most 20 tries with 500 ms between them, so it gives up after about 10 seconds.
            // Opening for reading while sharing only reads fails with an IOException while another
            // process has the file open for writing. After a false result the file is skipped
            // until a monitor reports it again.
            for (int attempt = 0; attempt < 20; attempt++)
            {
                if (!File.Exists(path)) return false;
                try
                {
                    // The file is only probed: the handle is closed at once.
                    using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(500);
                }
                catch (UnauthorizedAccessException)
                {
                    // Waiting does not change a denied access, so the file is given up at once.
                    return false;
                }
            }
            return false;
        }

        /// <summary>Tests the file and, when it matches, runs the actions on it and records it as processed.</summary>
        internal void ProcessFile(string path, string watchDirectoryPath, bool checkState)
        {
            var logger = Logger.ForContext("file", path);
            try
            {
                // The used variables are fetched again for each file.
                var usedVariables = controller.GetUsedVariables(this).ToList();
                // Every read shares the variable list and the watched folder. The constructor
                // reads the file's properties and throws IOException when the file is gone, which
                // the outer catch handles.
                RuleFileInformation Read(string filePath) =>
                    new RuleFileInformation(new FileInfo(filePath), usedVariables, logger) { WatchDirectoryPath = watchDirectoryPath };
                var file = Read(path);
                // A file is skipped when the state says so, or when it failed before with the same
                // write time. For example, a file that failed at ticks T and then raises Changed
                // with its write time still at T is skipped, but once it is edited it is tested
                // again.
                if (checkState && (State.ShouldIgnoreFile(file)
                    || notMatching.TryGetValue(path, out long modified) && modified == file.Modified.Ticks))
                {
                    return;
                }

                // With no condition the file never matches. Result blocks this thread until the
                // evaluation ends.
                if (Condition == null || !Condition.Evaluate(file, logger).Result)
                {
                    // Not tested again while the rule runs, unless the file changes.
                    if (checkState) notMatching[path] = file.Modified.Ticks;
                    logger.Debug("File {file} does not match the conditions");
                    return;
                }

                Status.SetActivity(RuleActivityStatus.Processing, "Processing " + file.FileInfo.Name);
                controller.Status.ActivityStatusMessage = Description + ": processing " + file.FileInfo.Name;
                logger.Information("Processing file {file}");

                // The file as it was found is kept for the state record and the messages, while
                // file follows the actions.
                var original = file;
                string current = path;
                foreach (var action in Actions)
                {
                    // An action that returns null ends the chain.
                    if (current == null) break;
                    // The file is read again only when the last action returned a different path,
                    // so the next action sees that file's properties and variable values.
                    if (current != file.FullName)
                    {
                        file = Read(current);
                    }
                    try
                    {
                        current = action.Run(file, logger);
                    }
                    catch (Exception ex)
                    {
                        // Break skips the remaining actions. The file is still recorded in State
                        // below.
                        logger.Error(ex, "Action {action} failed: {error}", action.GetType().Name, ex.Message);
                        Status.SetActivity(RuleActivityStatus.Error, "Action " + action.GetType().Name + " failed: " + ex.Message);
                        // A configuration fault also raises ConfigurationError, once per start.
                        if (ex is Actions.ActionConfigurationException) ReportConfigurationError(ex.Message);
                        break;
                    }
                }

                // Only watched runs record files. RunOnce leaves State unchanged.
                if (checkState)
                {
                    State.AddFile(original);
                    // The file as the actions left it, so that the rule does not act on it again.
                    if (current != null && current != original.FullName && File.Exists(current)) State.AddFile(Read(current));
                    // Reload updates the processed count shown for the rule.
                    Status.Reload();
                }
                Status.SetAction("Processed " + original.FileInfo.Name);
                controller.Status.ActionStatusMessage = Description + ": processed " + original.FileInfo.Name;
                // Subscribers get the path the file had when it was taken, not the path the
                // actions left.
                FileProcessed?.Invoke(this, new FileProcessEventArgs(path));
            }
            catch (IOException)
            {
                // The file was removed before it could be read.
            }
            catch (Exception ex)
            {
                // The file is added neither to State nor to notMatching, so a later event for it
                // tries it again.
                logger.Error(ex, "Could not process file {file}: {error}", path, ex.Message);
                Status.SetActivity(RuleActivityStatus.Error, ex.Message);
            }
        }

        private void ReportConfigurationError(string message)
        {
            // Exchange returns the old value, so only the first caller after Start sees 0 and
            // raises the event. Start sets the flag back to 0.
            if (Interlocked.Exchange(ref configurationErrorReported, 1) == 0) ConfigurationError?.Invoke(this, message);
        }

        /// <summary>
        /// Keeps the folder that found the path, whose Path becomes the file's WatchDirectoryPath.
        /// </summary>
        private class QueuedFile
        {
            public string Path;
            public WatchDirectory WatchDirectory;
        }
    }
}
