/*
 * Groups the controller's persisted settings into sub-states, each bound to its own document of
 * one database. Almost every property reads the database on each get and writes it on each set, so
 * nothing needs saving. IgnoreBuilds is the one exception: it is loaded once and written back on
 * each change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using LiteDB;

namespace FileJugglerCore.State.LiteDb.Controller
{
    /// <summary>The controller's persisted settings and messages, grouped in sub-states.</summary>
    public class LiteDbControllerState
    {
        /// <summary>
        /// Every sub-state shares the given database, and only Updates reads a value while it is
        /// being built.
        /// </summary>
        public LiteDbControllerState(LiteDatabase database)
        {
            Messages = new LiteDbMessagesState(database);
            Updates = new LiteDbUpdatesState(database);
            Incentives = new LiteDbIncentivesState(database);
            LogSettings = new LiteDbLogSettingsState(database);
            Evernote = new LiteDbEvernoteState(database);
        }

        public LiteDbMessagesState Messages { get; }
        public LiteDbUpdatesState Updates { get; }
        public LiteDbIncentivesState Incentives { get; }
        public LiteDbLogSettingsState LogSettings { get; }
        public LiteDbEvernoteState Evernote { get; }
    }

    public class LiteDbMessagesState : LiteDbState
    {
        public LiteDbMessagesState(LiteDatabase database) : base(database, "messages")
        {
        }

        /// <summary>
        /// False until it is first set.
        /// </summary>
        public bool RulesAreStillRunningMessageshown
        {
            get => Get(nameof(RulesAreStillRunningMessageshown), false);
            set => Set(nameof(RulesAreStillRunningMessageshown), value);
        }
    }

    public class LiteDbUpdatesState : LiteDbState
    {
        public LiteDbUpdatesState(LiteDatabase database) : base(database, "updates")
        {
            // Read once here, with an empty list when nothing is stored, so later changes must go
            // through this collection.
            IgnoreBuilds = new ObservableCollection<string>(Get(nameof(IgnoreBuilds), new string[0]));
            // Each add, remove or replace rewrites the whole array.
            IgnoreBuilds.CollectionChanged += (s, e) => Set(nameof(IgnoreBuilds), IgnoreBuilds.ToArray());
        }

        public string LatestBuild
        {
            // Null when no build has been stored.
            get => Get<string>(nameof(LatestBuild), null);
            set => Set(nameof(LatestBuild), value);
        }

        /// <summary>Builds the user chose not to be told about again; changes are saved at once.</summary>
        public ObservableCollection<string> IgnoreBuilds { get; }
    }

    public class LiteDbLogSettingsState : LiteDbState
    {
        public LiteDbLogSettingsState(LiteDatabase database) : base(database, "logsettings")
        {
        }

        /// <summary>Raised after a setting changed.</summary>
        public event EventHandler Changed;

        public bool LogDebug
        {
            get => Get(nameof(LogDebug), false);
            // Changed is raised after the write, so a listener that reads the setting gets the new
            // value.
            set { Set(nameof(LogDebug), value); Changed?.Invoke(this, EventArgs.Empty); }
        }

        public bool PurgeLog
        {
            // Defaults to true until it is first set.
            get => Get(nameof(PurgeLog), true);
            set { Set(nameof(PurgeLog), value); Changed?.Invoke(this, EventArgs.Empty); }
        }

        public int LogPurgeAfterDays
        {
            // Defaults to 90 until it is first set.
            get => Get(nameof(LogPurgeAfterDays), 90);
            set { Set(nameof(LogPurgeAfterDays), value); Changed?.Invoke(this, EventArgs.Empty); }
        }
    }
}
