/*
 * Edits one rule: its description, watched folders, condition tree and actions. The editors change
 * the rule's own objects, and the lists of folders and actions and the root condition are written
 * back to the rule whenever they change, so the rule always matches what the tab shows. Changes to
 * the folders and the condition raise MonitoredFilesChanged, so the file list is searched again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using FileJuggler.ViewModels.Actions;
using FileJuggler.ViewModels.Conditions;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore;
using FileJugglerCore.Variables;
using Action = FileJugglerCore.Actions.Action;

namespace FileJuggler.ViewModels.RuleViewModels
{
    public class RuleViewModel : RuleItemViewModel
    {
        /// <summary>
        /// The base constructor runs first and clones the rule as the saved copy. The handlers are
        /// wired only after each collection is filled, so filling raises nothing and the tab opens
        /// unmodified.
        /// </summary>
        public RuleViewModel(Rule rule, ViewModelServices viewModelServices) : base(rule, viewModelServices)
        {
            Rule = rule;

            WatchDirectories = new ObservableCollection<WatchDirectoryViewModel>();
            foreach (var watchDirectory in rule.WatchDirectories)
            {
                var watchDirectoryViewModel = new WatchDirectoryViewModel(watchDirectory);
                watchDirectoryViewModel.PropertyChanged += WatchDirectoryChanged;
                WatchDirectories.Add(watchDirectoryViewModel);
            }
            // Any add, remove or move rebuilds Rule.WatchDirectories from the whole list in its
            // new order. Each view model is unsubscribed before being subscribed, so old entries
            // keep one handler and new ones get theirs; the null arguments make the change count
            // as real.
            WatchDirectories.CollectionChanged += (sender, args) =>
            {
                Rule.WatchDirectories.Clear();
                foreach (var watchDirectoryViewModel in WatchDirectories)
                {
                    watchDirectoryViewModel.PropertyChanged -= WatchDirectoryChanged;
                    watchDirectoryViewModel.PropertyChanged += WatchDirectoryChanged;
                    Rule.WatchDirectories.Add(watchDirectoryViewModel.WatchDirectory);
                }
                WatchDirectoryChanged(sender, null);
            };

            // The root switcher has no parent; OwnerRule links it back to this rule.
            var rootCondition = new ConditionSwitcherViewModel(null, rule.Condition, viewModelServices) { OwnerRule = this };
            rootCondition.PropertyChanged += ConditionChanged;
            Condition = new ObservableCollection<ConditionSwitcherViewModel> { rootCondition };

            Actions = new ObservableCollection<ActionSwitcherViewModel>();
            foreach (var action in rule.Actions)
            {
                Actions.Add(CreateActionSwitcher(action));
            }
            // Adding, removing or reordering switchers rewrites Rule.Actions the same way, but
            // does not raise MonitoredFilesChanged.
            Actions.CollectionChanged += (sender, args) => ActionsChanged(sender, null);

            AddActionCommand = new RelayCommand(AddAction) { IsEnabled = true };
        }

        public event EventHandler MonitoredFilesChanged;

        public Rule Rule { get; }

        public bool Enabled
        {
            get { return Rule.Enabled; }
            set
            {
                Rule.Enabled = value;
                OnPropertyChanged("Enabled");
                Modified = true;
            }
        }

        public ObservableCollection<WatchDirectoryViewModel> WatchDirectories { get; }

        /// <summary>
        /// Holds one element, the switcher of the rule's root condition.
        /// </summary>
        public ObservableCollection<ConditionSwitcherViewModel> Condition { get; }

        public ObservableCollection<ActionSwitcherViewModel> Actions { get; }

        public ObservableCollection<VariableViewModel> Variables => viewModelServices.RegisteredClassesAccessor.VariableViewModels;

        public RelayCommand AddActionCommand { get; }

        /// <summary>
        /// Appends an action of the first registered type.
        /// </summary>
        public void AddAction()
        {
            // First() throws when no action type is registered, and Activator needs the type to
            // have a public parameterless constructor.
            Actions.Add(CreateActionSwitcher((Action)Activator.CreateInstance(viewModelServices.RegisteredClassesAccessor.Actions.First().Type)));
        }

        public IEnumerable<VariableUsage> GetUsedVariables()
        {
            // Asks the running application's controller, passing this rule model.
            return ((App)Application.Current).Controller.GetUsedVariables(Rule);
        }

        /// <summary>
        /// Puts the saved values back onto the same Rule object rather than replacing it, since
        /// RuleItem is read-only; the collections and condition are taken from the saved copy by
        /// reference.
        /// </summary>
        protected override void Restore(RuleItem savedItem)
        {
            base.Restore(savedItem);
            var savedRule = (Rule)savedItem;
            Rule.Enabled = savedRule.Enabled;
            Rule.WatchDirectories = savedRule.WatchDirectories;
            Rule.Condition = savedRule.Condition;
            Rule.Actions = savedRule.Actions;
        }

        private ActionSwitcherViewModel CreateActionSwitcher(Action action)
        {
            var actionSwitcher = new ActionSwitcherViewModel(action, viewModelServices);
            actionSwitcher.PropertyChanged += ActionsChanged;
            return actionSwitcher;
        }

        /// <summary>
        /// Expanding or selecting a tree item, or showing a folder's interval options, changes no part of the rule.
        /// </summary>
        private static bool IsTreeState(PropertyChangedEventArgs e)
        {
            // A null argument, as passed after a collection change, is never tree state; any
            // property whose name begins with IntervalOptions is skipped by the prefix test.
            return e != null && (e.PropertyName == "IsExpanded" || e.PropertyName == "IsSelected" || e.PropertyName.StartsWith("IntervalOptions"));
        }

        /// <summary>
        /// Runs for every property change of any switcher, with no tree-state filter, and rebuilds
        /// the whole action list in display order before marking the rule modified.
        /// </summary>
        private void ActionsChanged(object sender, PropertyChangedEventArgs e)
        {
            Rule.Actions.Clear();
            foreach (var actionSwitcher in Actions)
            {
                Rule.Actions.Add(actionSwitcher.Action);
            }
            Modified = true;
        }

        /// <summary>
        /// Only real folder edits mark the rule modified and ask for the file list to be searched
        /// again.
        /// </summary>
        private void WatchDirectoryChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsTreeState(e)) return;
            Modified = true;
            MonitoredFilesChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ConditionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsTreeState(e)) return;
            // Copied from the switcher on every real change, so the rule holds the same condition
            // object the root switcher currently holds.
            Rule.Condition = Condition[0].Condition;
            Modified = true;
            MonitoredFilesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
