/*
 * Shows a preview of the files in a rule's watch directories that currently satisfy the rule's
 * first condition. A change of data context, of the rule's monitored files or of
 * ChangingConditionType calls Update, which clears the list and restarts a one-second timer. When
 * the timer fires, DoUpdate copies the directories and condition into fields and starts a
 * BackgroundWorker. The worker walks the directories, evaluates each file and queues the matches.
 * UpdateListFromQueue moves queued additions and removals into FileListItems on the UI thread. If
 * a run is requested while the worker is busy, restartWorker makes its completion handler call
 * Update again, and the size and date columns are kept in step with what the rule uses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using FileJugglerCore;
using FileJugglerCore.Conditions;
using FileJugglerCore.CustomCollections;
using FileJugglerCore.Variables;

using FileJuggler.ViewModels;
using FileJuggler.ViewModels.RuleViewModels;

using FileJugglerCore.ExceptionReporting;
using FileJugglerCore.Log;

using FileJugglerCore.Variables.CustomDateAndTime;
using FileJugglerCore.Variables.Dates;

using Condition = FileJugglerCore.Conditions.Condition;
using Timer = System.Timers.Timer;

namespace FileJuggler.Controls
{
    /// <summary>
    /// Interaction logic for FileList.xaml
    /// </summary>
    public partial class FileList : UserControl
    {
        /// <summary>
        /// The worker thread fills this queue and the UI thread drains it in UpdateListFromQueue;
        /// BlockingCollection is thread-safe for this producer and consumer split.
        /// </summary>
        private readonly BlockingCollection<FileListItemViewModel> addItemsQueue = new BlockingCollection<FileListItemViewModel>();
        /// <summary>
        /// Holds paths of files that no longer exist after processing, queued by RuleFileProcessed
        /// and removed from the list at the next drain.
        /// </summary>
        private readonly BlockingCollection<string> removeItemsQueue = new BlockingCollection<string>();

        /// <summary>
        /// A copy taken by DoUpdate on the UI thread, so the worker iterates this collection
        /// instead of the view model's own.
        /// </summary>
        private BlockingCollection<FileJugglerCore.Monitor.WatchDirectory> watchDirectories;
        private Condition condition;
        private RuleViewModel ruleViewModel;
        private readonly BackgroundWorker updateWorker;
        /// <summary>
        /// Set when an update is requested while the worker is busy, so the completion handler
        /// starts over instead of showing results from the older run.
        /// </summary>
        private bool restartWorker = false;
        /// <summary>
        /// Caps the matches per run. The checks stop a run once about 1000 matches have been
        /// queued.
        /// </summary>
        private const int limit = 1000;
        /// <summary>
        /// DoUpdate resets this to zero and the worker increments it for each match.
        /// </summary>
        private int fileCount;

        /// <summary>
        /// The header texts also act as identifiers, because UpdateColumns finds its dynamic
        /// columns by comparing the header content with these constants.
        /// </summary>
        private const string SizeColumnHeader = "Size";
        private const string AccessedColumnHeader = "Accessed";
        private const string CreatedColumnHeader = "Created";
        private const string ModifiedColumnHeader = "Modified";

        /// <summary>
        /// A one-shot debounce timer. Update restarts it, so a burst of changes within one second
        /// leads to a single DoUpdate.
        /// </summary>
        private readonly Timer startUpdateTimer;
        /// <summary>
        /// Captured in the constructor, which runs on the UI thread, so the timer and worker
        /// callbacks can marshal work back to that thread.
        /// </summary>
        private Dispatcher uiDispatcher;

        private Type changingConditionType;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first directory searched always triggers a partial
        /// drain.
        /// </summary>
        private DateTime lastPartialListUpdate;
        private Point dragStartPoint;
        private DataObject dragData;

        public FileList()
        {
            uiDispatcher = Dispatcher.CurrentDispatcher;

            FileListItems = new RangeObservableCollection<FileListItemViewModel>();

            startUpdateTimer = new Timer();
            startUpdateTimer.Interval = 1000;
            startUpdateTimer.AutoReset = false;
            startUpdateTimer.Elapsed += (sender, e) =>
            {
                // Elapsed is raised on a thread-pool thread, and BeginInvoke moves DoUpdate to the
                // UI thread because it reads DataContext and sets Cursor.
                uiDispatcher.BeginInvoke(new Action(DoUpdate));
            };

            InitializeComponent();

            // No rule or condition is known yet, so every flag is false and this only removes any
            // size or date columns that are present.
            UpdateColumns();

            DataContextChanged += FileListDataContextChanged;

            updateWorker = new BackgroundWorker();
            updateWorker.WorkerSupportsCancellation = true;
            updateWorker.DoWork += updateWorker_DoWork;
            updateWorker.RunWorkerCompleted += UpdateWorkerOnRunWorkerCompleted;
        }

        /// <summary>
        /// Clearing restartWorker before CancelAsync keeps the completion handler from scheduling
        /// another search, and queued matches that have not been shown are discarded.
        /// </summary>
        public void Cancel()
        {
            if (updateWorker.IsBusy)
            {
                restartWorker = false;
                updateWorker.CancelAsync();
            }
            while (addItemsQueue.Count > 0)
            {
                addItemsQueue.Take();
            }
        }

        public Type ChangingConditionType
        {
            set
            {
                changingConditionType = value;
                Update();
            }
            get
            {
                return changingConditionType;
            }
        }

        void FileListDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing from the previous rule keeps a replaced view model from raising
            // further updates into this control.
            var oldRuleViewModel = e.OldValue as RuleViewModel;
            if (oldRuleViewModel != null)
            {
                oldRuleViewModel.Rule.FileProcessed -= RuleFileProcessed;
                oldRuleViewModel.MonitoredFilesChanged -= RuleMonitoredFilesChanged;
            }

            if (DataContext != null)
            {
                // Any non-null data context is cast to RuleViewModel, so a context of another type
                // throws InvalidCastException here.
                ruleViewModel = (RuleViewModel)DataContext;

                // HACK: This can't to in WPF pattern because using events. Could make this better by checking when mediator is set up?
                ruleViewModel.Rule.FileProcessed += RuleFileProcessed;
                ruleViewModel.MonitoredFilesChanged += RuleMonitoredFilesChanged;
                Update();
            }
        }

        private void RuleMonitoredFilesChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void Update()
        {
            // The visible results are cleared at once, but the new search only starts when the
            // timer fires; stopping and then starting the timer restarts the full interval.
            FileListItems.Clear();
            Cursor = Cursors.Wait;

            // Uses a timer to delay updating changes in case the rule is undergoing a lot of changes.
            // Prevents the rule from executing a lot and freezing the UI
            if (startUpdateTimer.Enabled)
            {
                startUpdateTimer.Stop();
            }
            startUpdateTimer.Start();
        }

        private void DoUpdate()
        {
            // Each early return restores the arrow cursor that Update set, because no worker run
            // will finish to reset it.
            if (DataContext == null)
            {
                Cursor = Cursors.Arrow;
                return;
            }

            if (updateWorker.IsBusy)
            {
                // Flags a restart before the snapshot fields below are replaced, so this run's
                // completion handler calls Update again.
                restartWorker = true;
                updateWorker.CancelAsync();
            }

            fileCount = 0;

            var rule = (RuleViewModel)DataContext;
            // A rule with no watch directories or no condition has nothing to list.
            if (rule.WatchDirectories.Count == 0)
            {
                Cursor = Cursors.Arrow;
                return;
            }

            if (rule.Condition.Count == 0)
            {
                Cursor = Cursors.Arrow;
                return;
            }

            watchDirectories = new BlockingCollection<FileJugglerCore.Monitor.WatchDirectory>();
            foreach (var watchDirectory in rule.WatchDirectories)
            {
                watchDirectories.Add(watchDirectory.WatchDirectory);
            }

            // Only the first condition entry is evaluated, and an empty condition list would match
            // nothing useful, so no search starts for it.
            condition = rule.Condition[0].Condition;
            if (condition is ConditionList && (condition as ConditionList).Conditions.Count == 0)
            {
                Cursor = Cursors.Arrow;
                return;
            }

            // RunWorkerAsync cannot be called while the worker is busy, so a still-running worker
            // only gets the restart flag, and its completion leads to Update and another DoUpdate
            // one second later.
            if (updateWorker.IsBusy)
            {
                restartWorker = true;
                updateWorker.CancelAsync();
            }
            else
            {
                updateWorker.RunWorkerAsync();
            }
        }

        private void updateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Discards leftovers from a cancelled run so they are not shown alongside the new
            // results.
            while (addItemsQueue.Count > 0)
            {
                addItemsQueue.Take();
            }

            foreach (var watchDirectory in watchDirectories)
            {
                // Cancellation and the match limit are checked before each watch directory, and
                // again inside SearchPath before each file and subfolder.
                if (updateWorker.CancellationPending || fileCount > limit)
                {
                    return;
                }

                SearchPath(watchDirectory.Path, watchDirectory);
            }
        }

        /// <summary>
        /// Depth-first search: the files in this path are evaluated first, a partial drain may
        /// follow, and then the subfolders are searched when the watch directory includes them.
        /// </summary>
        private void SearchPath(string path, FileJugglerCore.Monitor.WatchDirectory sourceWatchDirectory)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            // Create a fake rule execution
            var ruleState = ruleViewModel.Rule.State;
            // The logger is built from a Serilog configuration with no sinks added here, and it is
            // passed to both the file information and the condition evaluation.
            var exceptionReporter = new ExceptionReporter();
            IFileJugglerLogger fileJugglerLogger = new FileJugglerLogger(new Serilog.LoggerConfiguration().CreateLogger(), exceptionReporter);

            foreach (var file in Directory.GetFiles(path))
            {
                if (updateWorker.CancellationPending || fileCount > limit)
                {
                    return;
                }

                RuleFileInformation ruleFile;
                try
                {
                    ruleFile = new RuleFileInformation(new FileInfo(file), ruleViewModel.GetUsedVariables(), fileJugglerLogger);
                }
                catch (IOException ex)
                {
                    // skip file. Probably it was deleted after we made the list of files
                    continue;
                }

                // Evaluates the snapshot condition against the file's computed information, and
                // only a true Result queues the file.
                var evaluation = condition.Evaluate(ruleFile, fileJugglerLogger);
                if (evaluation.Result)
                {
                    // Each match records the root path of its watch directory, not the subfolder
                    // it was found in.
                    addItemsQueue.Add(new FileListItemViewModel(ruleFile, ruleViewModel.Rule, sourceWatchDirectory.Path));
                    fileCount++;
                }
            }

            // Drains after each directory once more than 10 items are waiting or 5 seconds have
            // passed, so large searches show results as they go. A directory that yields 3 matches
            // 2 seconds after the last drain keeps them queued.
            if (addItemsQueue.Count > 10 || DateTime.Now > lastPartialListUpdate.AddSeconds(5))
            {
                UpdateListFromQueue();
            }

            if (sourceWatchDirectory.WatchSubDirs)
            {
                // Exceptions from a subfolder are swallowed so one unreadable folder does not stop
                // the rest, while an exception from the top-level path reaches RunWorkerCompleted
                // as Error.
                foreach (var subfolder in Directory.GetDirectories(path))
                {
                    if (updateWorker.CancellationPending || fileCount >= limit)
                    {
                        return;
                    }

                    try
                    {
                        SearchPath(subfolder, sourceWatchDirectory);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void UpdateListFromQueue()
        {
            // Invoke blocks the worker until the UI thread has applied the batch, because
            // FileListItems is bound to the view and must change on the UI thread.
            uiDispatcher.Invoke(new System.Action(() =>
            {
                FileListItemViewModel fileItem;
                while (addItemsQueue.TryTake(out fileItem))
                {
                    FileListItems.Add(fileItem);
                }

                string removeFile;
                while (removeItemsQueue.TryTake(out removeFile))
                {
                    // Scans from the end and stops at the first hit, so only one entry per queued
                    // path is removed.
                    for (int i = FileListItems.Count - 1; i >= 0; i--)
                    {
                        if (FileListItems[i].FilePath == removeFile)
                        {
                            FileListItems.RemoveAt(i);
                            break;
                        }
                    }
                }

                // Refreshes the columns because the condition or the variables in use may have
                // changed since the last drain.
                UpdateColumns();
                lastPartialListUpdate = DateTime.Now;
            }));
        }

        private void UpdateWorkerOnRunWorkerCompleted(object sender,
            RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // A restart request replaces this run, so its results are not drained and Update
            // schedules a fresh search.
            if (restartWorker)
            {
                restartWorker = false;
                Update();
            }
            else
            {
                // This final drain picks up matches queued after the last partial update.
                UpdateListFromQueue();
                if (runWorkerCompletedEventArgs.Error != null)
                {
                    MessageBox.Show("Could not list all matching files \r\n\r\n" + runWorkerCompletedEventArgs.Error.Message, "Files", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            Cursor = Cursors.Arrow;
        }

        private void RuleFileProcessed(object sender, FileJugglerCore.State.FileProcessEventArgs e)
        {
            // Only files that no longer exist after processing are removed, so processed files
            // still on disk stay in the list.
            if (!File.Exists(e.FilePath))
            {
                removeItemsQueue.Add(e.FilePath);
                UpdateListFromQueue();
            }
        }

        /// <summary>
        /// The header is a GridViewColumnHeader so UpdateColumns can recognise it later, and
        /// GridViewSort gets the bound property name so the column can be sorted.
        /// </summary>
        private GridViewColumn CreateGridViewColumn(string header, string bindingPath)
        {
            var gridColumn = new GridViewColumn();
            gridColumn.DisplayMemberBinding = new Binding(bindingPath);

            var columnHeader = new GridViewColumnHeader();
            columnHeader.Content = header;
            columnHeader.HorizontalContentAlignment = HorizontalAlignment.Left;
            columnHeader.Padding = new Thickness(10, 0, 10, 0);
            GridViewSort.SetPropertyName(gridColumn, bindingPath);

            gridColumn.Header = columnHeader;
            return gridColumn;
        }

        private void UpdateColumns()
        {
            // Add or remove the size column
            bool hasSizeVariable = HasConditionType(condition, typeof(FileSizeVariableCondition));

            // Add or remove the dates columns
            bool hasAccessedTypeDate = false;
            bool hasCreatedTypeDate = false;
            bool hasModifiedTypeDate = false;

            if (ruleViewModel != null)
            {
                foreach (VariableUsage usage in ruleViewModel.GetUsedVariables())
                {
                    if (usage.Variable is AccessedDateVariable || usage.Variable is AccessedCustomDateVariable)
                    {
                        hasAccessedTypeDate = true;
                    }
                    if (usage.Variable is CreatedDateVariable || usage.Variable is CreatedCustomDateVariable)
                    {
                        hasCreatedTypeDate = true;
                    }
                    if (usage.Variable is ModifiedDateVariable || usage.Variable is ModifiedCustomDateVariable)
                    {
                        hasModifiedTypeDate = true;
                    }
                }
            }

            // The loop runs backwards so RemoveAt does not shift columns not yet visited. A needed
            // column that is found clears its flag, so only missing columns are appended below;
            // for example, an existing Size column that is still needed is kept and not added
            // twice.
            for (int i = FileGridView.Columns.Count - 1; i >= 0; i--)
            {
                var header = FileGridView.Columns[i].Header as GridViewColumnHeader;
                if (header != null)
                {
                    if (header.Content.ToString() == SizeColumnHeader)
                    {
                        if (!hasSizeVariable)
                        {
                            FileGridView.Columns.RemoveAt(i);
                        }
                        hasSizeVariable = false;
                    }
                    if (header.Content.ToString() == AccessedColumnHeader)
                    {
                        if (!hasAccessedTypeDate)
                        {
                            FileGridView.Columns.RemoveAt(i);
                        }
                        hasAccessedTypeDate = false;
                    }
                    if (header.Content.ToString() == CreatedColumnHeader)
                    {
                        if (!hasCreatedTypeDate)
                        {
                            FileGridView.Columns.RemoveAt(i);
                        }
                        hasCreatedTypeDate = false;
                    }
                    if (header.Content.ToString() == ModifiedColumnHeader)
                    {
                        if (!hasModifiedTypeDate)
                        {
                            FileGridView.Columns.RemoveAt(i);
                        }
                        hasModifiedTypeDate = false;
                    }
                }
            }

            if (hasSizeVariable)
            {
                FileGridView.Columns.Add(CreateGridViewColumn(SizeColumnHeader, "Size"));
            }
            if (hasAccessedTypeDate)
            {
                FileGridView.Columns.Add(CreateGridViewColumn(AccessedColumnHeader, "Accessed"));
            }
            if (hasCreatedTypeDate)
            {
                FileGridView.Columns.Add(CreateGridViewColumn(CreatedColumnHeader, "Created"));
            }
            if (hasModifiedTypeDate)
            {
                FileGridView.Columns.Add(CreateGridViewColumn(ModifiedColumnHeader, "Modified"));
            }
        }

        /// <summary>
        /// Walks nested ConditionLists recursively and matches the exact type only, so subclasses
        /// of conditionType do not count. It returns false while no condition has been captured.
        /// </summary>
        private bool HasConditionType(Condition examineCondition, Type conditionType)
        {
            if (condition == null)
                return false;
            if (examineCondition.GetType() == conditionType)
            {
                return true;
            }

            if (examineCondition is FileJugglerCore.Conditions.ConditionList)
            {
                foreach (Condition listCondition in ((ConditionList)examineCondition).Conditions)
                {
                    if (HasConditionType(listCondition, conditionType))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public RangeObservableCollection<FileListItemViewModel> FileListItems { get; private set; }

        private void FileListViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stores the press position in window coordinates (null target), which is the same
            // frame FileListViewMouseMove uses to measure drag distance.
            dragStartPoint = e.GetPosition(null);
        }

        private void FileListViewMouseMove(object sender, MouseEventArgs e)
        {
            if (FileListView.SelectedItems.Count == 0)
            {
                return;
            }

            var mousePos = e.GetPosition(null);
            Vector diff = dragStartPoint - mousePos;

            // A drag starts only while the left button is held and the pointer has moved past the
            // system's minimum drag distance on either axis.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    var dragFileList = new List<string>();
                    foreach (var item in FileListView.SelectedItems)
                    {
                        var fileListItem = item as FileListItemViewModel;
                        if (fileListItem != null)
                        {
                            dragFileList.Add(fileListItem.FilePath);
                        }
                    }

                    // The FileDrop format carries an array of full paths, which lets drop targets
                    // such as Explorer receive the selected files, and a move is the effect
                    // offered.
                    dragData = new DataObject(DataFormats.FileDrop, dragFileList.ToArray());

                    DragDrop.DoDragDrop(FileListView, dragData, DragDropEffects.Move);
                }
            }
        }

        private void MarkUnprocessedClick(object sender, RoutedEventArgs e)
        {
            foreach (var item in FileListView.SelectedItems)
            {
                var fileListItem = item as FileListItemViewModel;
                if (fileListItem != null)
                {
                    // Removing a path from the rule state marks it unprocessed; the status is then
                    // reloaded and the list is rebuilt.
                    ruleViewModel.Rule.State.RemoveFile(fileListItem.FilePath);
                }

            }
            ruleViewModel.Rule.Status.Reload();
            Update();
        }

        private void MarkAllUnprocessedClick(object sender, RoutedEventArgs e)
        {
            // Clears every processed file from the rule state, then refreshes the status and the
            // list in the same order as the single-item case.
            ruleViewModel.Rule.State.ClearFiles();
            ruleViewModel.Rule.Status.Reload();
            Update();
        }

        private void ViewFileContentClick(object sender, RoutedEventArgs e)
        {
            // The preview opens only when exactly one item is selected.
            if (FileListView.SelectedItems.Count == 1)
            {
                var preview = new FileContentsPreviewWindow(null)
                {
                    PreviewFile = ((FileListItemViewModel)FileListView.SelectedItems[0]).FilePath
                };
                preview.Show();
            }
        }


    }
}
