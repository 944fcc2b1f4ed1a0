/*
 * Connects a Controller to the WPF interface. It builds tree view models for the top-level rules
 * and groups, copies changes in the shared variable view-model list back into the controller's
 * variable list, and forwards status text and save notifications. Copy, save, edit and delete
 * requests arrive as events from the shared message dispatcher and are applied to
 * Controller.RuleItems. Edit requests, including those from AddRule and copying, become detail
 * view models raised through ShowRuleItemRequested. The constructor must run on the UI thread,
 * because it captures that thread's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using FileJuggler.RegisteredClasses;
using FileJuggler.ViewModels.RuleViewModels;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore;
using FileJugglerCore.CustomCollections;
using FileJugglerCore.Log;
using FileJugglerCore.State.LiteDb.Controller;
using FileJugglerCore.Variables;
using Variable = FileJugglerCore.Variables.Variable;
using MessageBox = System.Windows.MessageBox;

namespace FileJuggler.ViewModels
{
    public class ControllerViewModel : BaseViewModel
    {
        public Controller Controller { get; }
        public RelayCommand AddRuleCommand { get; private set; }
        public RelayCommand AddRuleGroupCommand { get; private set; }

        public LogViewModel LogViewModel { get; set; }

        public LogStats LogStats { get; }

        /// <summary>
        /// Dispatcher of the thread that ran the constructor; the configuration-saved notification
        /// is sent back through it.
        /// </summary>
        private Dispatcher uiThreadDispatcher;

        private readonly ViewModelServices viewModelServices;
        /// <summary>
        /// Receives both Controller.RuleItems and the tree's Rules collection, with CreateViewModel
        /// as its factory for new tree items.
        /// </summary>
        private FileJuggler.ViewModels.RuleViewModels.RuleItemsCollectionMapper RuleItemsToTreeViewModels;

        public ControllerViewModel(Controller controller, ViewModelServices viewModelServices)
        {
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so later BeginInvoke
            // calls only reach the UI thread if the constructor was called there.
            uiThreadDispatcher = Dispatcher.CurrentDispatcher;

            Controller = controller;
            this.viewModelServices = viewModelServices;

            // Initialise variables

            foreach (var variable in controller.Variables)
            {
                // Each model variable is wrapped in the view model that the registered-classes
                // factory creates for it.
                Variables.Add(viewModelServices.RegisteredClassesAccessor.Variables.CreateViewModel(variable));
            }

            // Subscribed only after the initial fill, so the variables just loaded are not added
            // to controller.Variables a second time.
            Variables.CollectionChanged += VariablesOnCollectionChanged;


            // Initialise Rules
            Rules = new ObservableCollection<TreeViewItemViewModel>();
            foreach (var ruleItem in Controller.RuleItems)
            {
                // Top-level items get tree view models with no parent.
                Rules.Add(CreateViewModel(ruleItem));
            }
            // The mapper is built after Rules has been filled, so it starts from collections that
            // already match.
            RuleItemsToTreeViewModels = new RuleItemsCollectionMapper(controller.RuleItems, Rules);
            RuleItemsToTreeViewModels.CreateViewModel += CreateViewModel;


            // A RelayCommand starts disabled, so IsEnabled must be set before the buttons can run
            // these commands.
            AddRuleCommand = new RelayCommand(AddRule) {IsEnabled = true};
            AddRuleGroupCommand = new RelayCommand(AddGroup) {IsEnabled = true};
            // The status text is copied once here; later changes arrive through
            // StatusPropertyChanged.
            ActivityStatus = controller.Status.ActivityStatusMessage;
            ActionStatus = controller.Status.ActionStatusMessage;


            LogViewModel = new LogViewModel(controller.RuleDescriptions, viewModelServices, controller.Logger);
            LogStats = controller.LogStats;

            Controller.Status.PropertyChanged += StatusPropertyChanged;


            // Handled by queueing the dispatcher call onto the UI thread; see
            // ControllerConfigurationSaved.
            Controller.ConfigurationSaved += ControllerConfigurationSaved;

            // Rule view models elsewhere ask for copy, save, edit and delete through these four
            // dispatcher events.
            viewModelServices.MessageDispatcher.CopyRuleItemRequested += CopyRuleItem;
            viewModelServices.MessageDispatcher.SaveRuleItemRequested += SaveRuleItem;
            viewModelServices.MessageDispatcher.EditRuleItemRequested += EditRuleItem;
            viewModelServices.MessageDispatcher.DeleteRuleItemRequested += DeleteRuleItem;
        }


        private void ControllerConfigurationSaved(object sender, EventArgs e)
        {
            // BeginInvoke queues the call on the captured UI dispatcher and returns without
            // waiting for SetConfigurationSaved to run.
            uiThreadDispatcher.BeginInvoke(
                new Action(() => { viewModelServices.MessageDispatcher.SetConfigurationSaved(); }));
        }

        /// <summary>
        /// Factory for top-level tree items, used for the initial fill and by the mapper. A Rule
        /// maps to TreeRuleViewModel and a RuleGroup to TreeRuleGroupViewModel, both with no
        /// parent; any other RuleItem subtype throws ArgumentException.
        /// </summary>
        private TreeRuleItemViewModel CreateViewModel(RuleItem ruleItem)
        {
            TreeRuleItemViewModel newModel = null;

            var asRule = ruleItem as Rule;
            if (asRule != null)
            {
                newModel = new TreeRuleViewModel(asRule, null, viewModelServices);
            }
            var asGroup = ruleItem as RuleGroup;
            if (asGroup != null)
            {
                newModel = new TreeRuleGroupViewModel(asGroup, null, viewModelServices);
            }

            if (newModel == null) throw new ArgumentException("Unexpected type", nameof(ruleItem));

            return newModel;
        }

        /// <summary>
        /// Only the model collection changes here; the tree's Rules collection is not touched
        /// directly.
        /// </summary>
        public void AddGroup()
        {
            var newRuleGroup = new RuleGroup();
            newRuleGroup.Description = "New Group";
            Controller.RuleItems.Add(newRuleGroup);
            Controller.SaveConfiguration();
        }

        /// <summary>
        /// Adds a rule with the defaults from SetNewRuleDefaults at the end of the top level, then
        /// opens it for editing at once.
        /// </summary>
        public void AddRule()
        {
            var newRule = new Rule();

            newRule.SetNewRuleDefaults();

            AddRule(newRule);
        }

        /// <summary>
        /// Adds the given rule at the end of the top level and opens it for editing.
        /// </summary>
        public void AddRule(Rule newRule)
        {
            Controller.RuleItems.Add(newRule);
            EditRuleItem(newRule);
        }


        /// <summary>
        /// Raised with a detail view model each time a rule or group is to be edited, so that
        /// subscribers can show it.
        /// </summary>
        public event EventHandler<RuleItemViewModel> ShowRuleItemRequested;

        void EditRuleItem(object sender, RuleItem ruleItem)
        {
            EditRuleItem(ruleItem);
        }

        /// <summary>
        /// Wraps a Rule in RuleViewModel or a RuleGroup in RuleGroupViewModel; for any other type
        /// the event is raised with null.
        /// </summary>
        void EditRuleItem(RuleItem ruleItem)
        {
            RuleItemViewModel viewModel = null;

            var asRule = ruleItem as Rule;
            if (asRule != null)
            {
                viewModel = new RuleViewModel(asRule, viewModelServices);
            }
            var asGroup = ruleItem as RuleGroup;
            if (asGroup != null)
            {
                viewModel = new RuleGroupViewModel(asGroup, viewModelServices);
            }

            ShowRuleItemRequested?.Invoke(this, viewModel);
        }


        /// <summary>
        /// The copy is always appended at the end of the top level, even when the source sits
        /// inside a group. It is opened for editing only when EditCopy is set.
        /// </summary>
        void CopyRuleItem(object sender, CopyRuleItemRequest request)
        {
            var asRule = request.RuleItem as Rule;
            if (asRule != null)
            {
                var newRule = CreateRuleClone(asRule);
                Controller.RuleItems.Add(newRule);

                if (request.EditCopy)
                {
                    EditRuleItem(newRule);
                }
            }

            var asRuleGroup = request.RuleItem as RuleGroup;
            if (asRuleGroup != null)
            {
                var newRuleGroup = CopyRuleGroup(asRuleGroup);
                Controller.RuleItems.Add(newRuleGroup);

                if (request.EditCopy)
                {
                    EditRuleItem(newRuleGroup);
                }
            }

            Controller.SaveConfiguration();
        }

        /// <summary>
        /// Clones the group, prefixes its description, then appends fresh copies of each child:
        /// rules through CreateRuleClone and nested groups by recursion. For example, group "Inbox"
        /// holding rule "Move PDFs" yields "Copy of Inbox" holding a disabled "Copy of Move PDFs"
        /// with a new RuleId.
        /// </summary>
        RuleGroup CopyRuleGroup(RuleGroup sourceRuleGroup)
        {
            var newRuleGroup = (RuleGroup) sourceRuleGroup.Clone();
            newRuleGroup.Description = "Copy of " + sourceRuleGroup.Description;


            foreach (var ruleItem in sourceRuleGroup.Rules)
            {
                var asRule = ruleItem as Rule;
                if (asRule != null)
                {
                    newRuleGroup.Rules.Add(CreateRuleClone(asRule));
                }
                var asGroup = ruleItem as RuleGroup;
                if (asGroup != null)
                {
                    newRuleGroup.Rules.Add(CopyRuleGroup(asGroup));
                }
            }
            return newRuleGroup;
        }
        Rule CreateRuleClone(Rule sourceRule)
        {
            // The clone gets a new RuleId so that it does not share its identity with the source
            // rule.
            var newRule = (Rule) sourceRule.Clone();
            newRule.Enabled = false; // clone is disabled by default
            newRule.RuleId = Guid.NewGuid();
            newRule.Description = "Copy of " + newRule.Description;

            return newRule;
        }

        /// <summary>
        /// Moves a rule or group to position targetIndex under targetParent, where null means the
        /// top level. The item is first removed from its current place, either the top level or its
        /// parent group, so targetIndex counts positions in the list after that removal.
        /// </summary>
        public void DragDropMove(TreeViewItemViewModel draggedItem, TreeViewItemViewModel targetParent, int targetIndex)
        {
            var draggedRuleItemItemViewModel = (TreeRuleItemViewModel) draggedItem;

            if (draggedRuleItemItemViewModel.Parent == null)
            {
                Controller.RuleItems.Remove(draggedRuleItemItemViewModel.RuleItem);
            }
            else
            {
                var parentGroup = (TreeRuleGroupViewModel) draggedRuleItemItemViewModel.Parent;
                parentGroup.RuleGroup.Rules.Remove(draggedRuleItemItemViewModel.RuleItem);
            }

            if (targetParent == null)
            {
                // Indexes past the end append instead of inserting. With three items left,
                // targetIndex 5 appends and targetIndex 3 inserts at the end. An index that Insert
                // still rejects, such as a negative one, falls back to Add in the catch.
                if (Controller.RuleItems.Count() < targetIndex)
                {
                    Controller.RuleItems.Add(draggedRuleItemItemViewModel.RuleItem);
                }
                else
                {
                    try
                    {
                        Controller.RuleItems.Insert(targetIndex, draggedRuleItemItemViewModel.RuleItem);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        Controller.RuleItems.Add(draggedRuleItemItemViewModel.RuleItem);
                    }
                }
            }
            else
            {
                // Inside a group the item is inserted directly into that group's Rules at
                // targetIndex.
                var targetGroup = (TreeRuleGroupViewModel) targetParent;
                targetGroup.RuleGroup.Rules.Insert(targetIndex,
                    draggedRuleItemItemViewModel.RuleItem);
            }

            Controller.SaveConfiguration();
        }

        public string ActivityStatus { get; private set; }
        public string ActionStatus { get; private set; }

        /// <summary>
        /// On any property change, both messages are re-read from the sending ControllerStatus and
        /// both notifications are raised, whichever one changed.
        /// </summary>
        void StatusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ActivityStatus = (sender as ControllerStatus).ActivityStatusMessage;
            ActionStatus = (sender as ControllerStatus).ActionStatusMessage;

            OnPropertyChanged("ActivityStatus");
            OnPropertyChanged("ActionStatus");
        }

        /// <summary>
        /// Asks for confirmation in a Yes/No box naming the item type and description; any answer
        /// other than Yes leaves the rules unchanged.
        /// </summary>
        void DeleteRuleItem(object sender, RuleItem deleteItem)
        {
            var ruleType = "Rule";
            if (deleteItem is RuleGroup) ruleType = "Rule Group";

            if (MessageBox.Show($"Do you want to delete the {ruleType} \"{deleteItem.Description}\"",
                $"Delete {ruleType}", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                DeleteRuleRecursive(Controller.RuleItems, deleteItem);
                Controller.SaveConfiguration();
            }
        }

        /// <summary>
        /// Tries to remove the item from this list first, then searches each group's Rules
        /// depth-first. Returns true at the first successful removal, so at most one occurrence is
        /// removed, and returns false when the item is not found anywhere in the tree.
        /// </summary>
        bool DeleteRuleRecursive(AsyncObservableCollection<RuleItem> list, RuleItem itemToDelete)
        {
            if (list.Remove(itemToDelete))
            {
                return true;
            }
            foreach (var ruleItem in list)
            {
                var asRuleGroup = ruleItem as RuleGroup;
                if (asRuleGroup == null) continue;

                if (DeleteRuleRecursive(asRuleGroup.Rules, itemToDelete)) return true;
            }

            return false;
        }


        ///
        /// Save Configuration
        /// 

        void SaveRuleItem(object sender, RuleItemViewModel e)
        {
            // The passed view model is not used; the whole configuration is saved.
            Controller.SaveConfiguration();
        }

        public LiteDbControllerState ControllerState
        {
            get { return Controller.ControllerState; }
        }

        /// <summary>
        /// True when EnabledRules yields at least one item; it is evaluated again on every read.
        /// </summary>
        public bool HasEnabledRules
        {
            get { return Controller.EnabledRules.Any(); }
        }

        public ObservableCollection<TreeViewItemViewModel> Rules { get; }
        /// <summary>
        /// A shared collection owned by the registered-classes accessor, not one created for each
        /// controller view model.
        /// </summary>
        public ObservableCollection<VariableViewModel> Variables
        {
            get { return viewModelServices.RegisteredClassesAccessor.VariableViewModels; }
        }

        /// <summary>
        /// Keeps Controller.Variables in step with the view-model list. Add and Remove copy the
        /// wrapped variables across. Replace swaps each old variable for the new one at the old
        /// variable's position. Every other action, such as Reset or Move, clears
        /// Controller.Variables and rebuilds it in the current order of Variables.
        /// </summary>
        void VariablesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newItem in notifyCollectionChangedEventArgs.NewItems)
                    {
                        Controller.Variables.Add((newItem as VariableViewModel).Variable);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in notifyCollectionChangedEventArgs.OldItems)
                    {
                        Controller.Variables.Remove((oldItem as VariableViewModel).Variable);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                {
                    for (var i = 0; i < notifyCollectionChangedEventArgs.OldItems.Count; i++)
                    {
                        var oldItem = (VariableViewModel)notifyCollectionChangedEventArgs.OldItems[i];
                        var newItem = (VariableViewModel)notifyCollectionChangedEventArgs.NewItems[i];

                        // Example: replacing the view model whose variable is at index 2 removes
                        // that variable and inserts the new one at index 2, so the order is kept.
                        var oldPos = Controller.Variables.IndexOf(oldItem.Variable);
                        Controller.Variables.Remove(oldItem.Variable);
                        Controller.Variables.Insert(oldPos, newItem.Variable);
                    }
                    break;
                }
                default:
                    Controller.Variables.Clear();
                    foreach (var variableViewModel in Variables)
                    {
                        Controller.Variables.Add(variableViewModel.Variable);
                    }
                    break;
            }
        }

        public void ExportConfiguration(string filePath)
        {
            Controller.ExportConfiguration(filePath);
        }

        /// <summary>
        /// The counts of imported rules and variables are passed straight through from
        /// Controller.ImportConfiguration.
        /// </summary>
        public void ImportConfiguration(string filePath, out int importedRules, out int importedVariables)
        {
            Controller.ImportConfiguration(filePath, out importedRules, out importedVariables);

            // Imported variables get their view models, as the loaded ones do in the constructor.
            Variables.CollectionChanged -= VariablesOnCollectionChanged;
            foreach (var variable in Controller.Variables.Where(v => Variables.All(m => m.Variable != v)).ToList())
            {
                Variables.Add(viewModelServices.RegisteredClassesAccessor.Variables.CreateViewModel(variable));
            }
            Variables.CollectionChanged += VariablesOnCollectionChanged;
        }
    }
}
