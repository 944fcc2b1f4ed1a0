/*
 * Wraps a core Rule for data binding. Its watch directories, single root condition and actions are
 * mirrored into BindingLists, and their ListChanged handlers write each edit back into the Rule.
 * Every change notification also marks the view model Modified, raising "Modified" once, before
 * the first other notification. Edits to watch directories or to the condition also raise
 * MonitoredFilesChanged, but edits to actions do not.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FileJuggler.ViewModels.Actions;
using FileJuggler.ViewModels.Conditions;
using FileJugglerCore;
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels
{
    public class RuleViewModel : INotifyPropertyChanged
    {
        private Rule rule;
        private BindingList<WatchDirectoryViewModel> watchDirectories;
        private BindingList<BaseConditionViewModel> condition;
        private BindingList<BaseActionViewModel> actions;

        /// <summary>
        /// Raised after changes to the watch directory list or the condition list.
        /// </summary>
        public event EventHandler<MonitedFilesChangedEventArgs> MonitoredFilesChanged;

        /// <summary>
        /// Starts true; RuleListView sets it on every listed rule when its own Enabled changes.
        /// </summary>
        private bool canEnable = true;

        public RuleViewModel(Rule rule)
        {
            this.rule = rule;

            watchDirectories = new BindingList<WatchDirectoryViewModel>();
            foreach (WatchDirectory lwd in rule.WatchDirectories)
            {
                watchDirectories.Add(new WatchDirectoryViewModel(lwd));
            }
            // The handler is attached after the initial fill, so the Adds above are not copied
            // back into the rule a second time.
            watchDirectories.ListChanged += new ListChangedEventHandler(this.WatchDirectoriesChanged);

            // Conditions
            if (rule.Condition != null)
            {
                // Stays null when the rule has no condition. The handler is attached after the
                // single Add, because ConditionChanged throws on ItemAdded.
                condition = new BindingList<BaseConditionViewModel>();
                condition.Add(new BaseConditionViewModel(null, rule.Condition));
                condition.ListChanged += new ListChangedEventHandler(this.ConditionChanged);
            }

            // Actions
            actions = new BindingList<BaseActionViewModel>();
            foreach (FileJugglerCore.Actions.BaseAction action in rule.Actions)
            {
                actions.Add(new BaseActionViewModel(action));
            }
            // Attached after the fill for the same reason as the watch directory handler.
            actions.ListChanged += new ListChangedEventHandler(this.ActionsChanged);
        }

        public Rule Rule
        {
            get { return rule; }
            set
            {
                // The clone is taken before the swap so the old values can be compared.
                // Description compares as a string value. A null value throws at the first
                // comparison.
                Rule oldRule = (Rule)rule.Clone();
                rule = value;

                // The bound lists are rebuilt from the new rule, so that their handlers write
                // later edits into the items they show.
                watchDirectories = new BindingList<WatchDirectoryViewModel>();
                foreach (WatchDirectory lwd in rule.WatchDirectories)
                {
                    watchDirectories.Add(new WatchDirectoryViewModel(lwd));
                }
                watchDirectories.ListChanged += new ListChangedEventHandler(this.WatchDirectoriesChanged);
                condition = null;
                if (rule.Condition != null)
                {
                    condition = new BindingList<BaseConditionViewModel>();
                    condition.Add(new BaseConditionViewModel(null, rule.Condition));
                    condition.ListChanged += new ListChangedEventHandler(this.ConditionChanged);
                }
                actions = new BindingList<BaseActionViewModel>();
                foreach (FileJugglerCore.Actions.BaseAction action in rule.Actions)
                {
                    actions.Add(new BaseActionViewModel(action));
                }
                actions.ListChanged += new ListChangedEventHandler(this.ActionsChanged);

                if (rule.Description != oldRule.Description)
                {
                    OnPropertyChanged("Description");
                    OnPropertyChanged("ShortDescription");
                }
                if (rule.WatchDirectories != oldRule.WatchDirectories)
                {
                    OnPropertyChanged("WatchDirectories");
                }
                if (rule.Condition != oldRule.Condition)
                {
                    OnPropertyChanged("Condition");
                }
                if (rule.Actions != oldRule.Actions)
                {
                    OnPropertyChanged("Actions");
                }
            }
        }

        public bool CanEnable
        {
            get { return canEnable; }
            set 
            {
                canEnable = value;
                OnPropertyChanged("CanEnable");
            }
        }

        public Boolean Enabled
        {
            get { return rule.Enabled; }
            set
            {
                rule.Enabled = value;
                OnPropertyChanged("Enabled");
            }
        }

        public String Description
        {
            get { return rule.Description; }
            set
            {
                rule.Description = value;
                OnPropertyChanged("Description");
                OnPropertyChanged("ShortDescription");
            }
        }

        public String ShortDescription
        {
            get
            {
                // For example, a 30-character description shows its first 21 characters plus "..."
                // (24 in all), while a 25-character description is shown whole.
                if (rule.Description == null)
                {
                    return "";
                }
                else if (rule.Description.Length > 25)
                {
                    return rule.Description.Substring(0, 21) + "...";
                }
                else
                {
                    return rule.Description;
                }
            }
        }

        /// <summary>
        /// OnPropertyChanged sets this to true. Setting Modified back to false lets the next change
        /// raise "Modified" again.
        /// </summary>
        private bool modified = false;
        public bool Modified
        {
            get { return modified; }
            set
            {
                modified = value;
                OnPropertyChanged("Modified");
            }
        }
        #region WatchDirectories
        public BindingList<WatchDirectoryViewModel> WatchDirectories
        {
            get { return watchDirectories; }
        }

        private void WatchDirectoriesChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                // The bound list and rule.WatchDirectories are kept parallel index for index, so the
                // new item goes in at its own index. On ItemDeleted the item is already gone from
                // the bound list, so only its index is used.
                rule.WatchDirectories.Insert(e.NewIndex, watchDirectories[e.NewIndex].WatchDirectory);
            }
            else if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                rule.WatchDirectories.RemoveAt(e.NewIndex);
            }
            else if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                rule.WatchDirectories[e.NewIndex] = watchDirectories[e.NewIndex].WatchDirectory;
            }
            else
            {
                // Any other change type, such as a reset, replaces the rule's list with a fresh
                // one built in the bound list's order.
                rule.WatchDirectories = new List<WatchDirectory>();
                foreach (WatchDirectoryViewModel wdvm in watchDirectories)
                {
                    rule.WatchDirectories.Add(wdvm.WatchDirectory);
                }
            }
            OnPropertyChanged("WatchDirectories");

            OnMonitedFilesChangedEventArgs();
        }
        #endregion WatchDirectories

        #region Condition
        public BindingList<BaseConditionViewModel> Condition
        {
            get { return condition; }
        }

        private void ConditionChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                // The root condition is fixed at exactly one item, so adding or removing throws to
                // whoever changed the list.
                throw new Exception("Cannot add condition: Only one condition possible.");
            }
            else if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                throw new Exception("Cannot remove condition: Must be one condition at all times.");
            }
            else if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                // Both remaining cases re-read index 0, the only item.
                rule.Condition = condition[0].Condition;
            }
            else
            {
                rule.Condition = condition[0].Condition;
            }
            OnPropertyChanged("Condition");

            OnMonitedFilesChangedEventArgs();
        }
        #endregion Condition

        #region Actions
        public BindingList<BaseActionViewModel> Actions
        {
            get { return actions; }
        }

        private void ActionsChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                // Mirrors the watch directory handling. Action edits do not raise
                // MonitoredFilesChanged.
                rule.Actions.Insert(e.NewIndex, actions[e.NewIndex].Action);
            }
            else if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                rule.Actions.RemoveAt(e.NewIndex);
            }
            else if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                rule.Actions[e.NewIndex] = actions[e.NewIndex].Action;
            }
            else
            {
                rule.Actions = new List<FileJugglerCore.Actions.BaseAction>();
                foreach (BaseActionViewModel bavm in actions)
                {
                    rule.Actions.Add(bavm.Action);
                }
            }
            OnPropertyChanged("Actions");
        }
        #endregion Actions

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                // "Modified" is excluded so that setting Modified to false does not flip it back
                // to true. Because this runs only when PropertyChanged has a subscriber, a view
                // model with no subscriber stays unmodified.
                if (!modified && propertyName != "Modified")
                {
                    modified = true;
                    PropertyChanged(this, new PropertyChangedEventArgs("Modified"));  
                }
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnMonitedFilesChangedEventArgs()
        {
            // The delegate is copied to a local so an unsubscribe between the null check and the
            // call cannot leave it null.
            EventHandler<MonitedFilesChangedEventArgs> handler = MonitoredFilesChanged;

            if (handler != null)
            {
                MonitedFilesChangedEventArgs e = new MonitedFilesChangedEventArgs();    
                handler(this, e);
            }
        }
    }
}
