/*
 * Dialog that lists the variables passed in, filtered by a SelectVariableFilter. The user can pick
 * one, add a user-input variable, or edit or delete an ordinary one. The constructor keeps the
 * caller's collection and builds VariablesTree from it before InitializeComponent. The tree holds
 * VariableTreeGroupViewModel nodes with VariableListViewModel children, or a flat list of
 * VariableListViewModel items for the text-search filter. Add, edit and delete change both the
 * tree and the caller's collection so the two stay in step. Selection changes decide which buttons
 * are enabled, and the result leaves through SelectedVariable and the VariableSelected or
 * VariableNotSelected events before the window closes.
 */
using FileJuggler.RegisteredClasses;
using FileJuggler.ViewModels;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore;
using FileJugglerCore.Variables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FileJuggler.Controls
{
    public partial class SelectVariableWindow
    {
        /// <summary>
        /// Registered under the name VariablesTree, which the VariablesTree property wraps. Its
        /// value stays null until InitializeVariables assigns a new collection.
        /// </summary>
        private static readonly DependencyProperty VariablesProperty = DependencyProperty.Register("VariablesTree", typeof(ObservableCollection<TreeViewItemViewModel>), typeof(SelectVariableWindow), new UIPropertyMetadata(null));
        /// <summary>
        /// Holds the caller's collection itself, not a copy, so additions, deletions and edits made
        /// in this window change it directly.
        /// </summary>
        private readonly ObservableCollection<VariableViewModel> variables;

        /// <summary>
        /// Null until the insert button succeeds. It is assigned just before VariableSelected is
        /// raised.
        /// </summary>
        public VariableViewModel SelectedVariable { get; private set; }

        public SelectVariableWindow(ObservableCollection<VariableViewModel> variables, SelectVariableFilter filter = SelectVariableFilter.None)
        {
            // A null collection is rejected before anything is built.
            if (variables == null)
            {
                throw new ArgumentNullException("variables");
            }

            this.variables = variables;
            InitializeVariables(filter);

            DataContext = this;
            InitializeComponent();
        }

        private void InitializeVariables(SelectVariableFilter filter)
        {
            VariablesTree = new ObservableCollection<TreeViewItemViewModel>();
            VariableTreeGroupViewModel currentGroup = null;

            // Grouping below only compares each variable with the most recent group title, so
            // variables sharing a Group land in one node only when this sort places them next to
            // each other. Titles appearing in the order A, B, A would give three nodes, two titled
            // A.
            foreach (VariableViewModel variableViewModel in variables.OrderBy(v => v.GroupOrder).ThenBy(v => v.Type).ThenBy(v => v.Order))
            {
                bool include = true;
                if (filter == SelectVariableFilter.ConditionVariables)
                {
                    // As only these conditions need variables, we will only select variables that are needed by the selected condition.
                    //   Do not include the primary condition variable as it is always available internally
                    if (variableViewModel.ConditionType == null || variableViewModel.Primary)
                        include = false;
                }
                if (filter == SelectVariableFilter.TextSearchVariables)
                {
                    // Not all variables can be used as a text search replacement
                    Type variableType = variableViewModel.Variable.GetType();
                    // The membership test uses the variable's runtime type, so a subclass of a
                    // listed type is excluded.
                    if (!RegisteredVariables.GetAvailableSearchVariables().Contains(variableType))
                        include = false;

                    // Also do not include the computer name variable as it is not supported in the text seach
                    if (variableViewModel.Type == VariableType.ComputerName)
                        include = false;
                }

                if (include)
                {
                    // With the None and ConditionVariables filters the result is two levels deep:
                    // group nodes holding variable items.
                    if (filter != SelectVariableFilter.TextSearchVariables) // Text search filter does not use grouping
                    {
                        // A new group node starts whenever the title differs from the previous
                        // included variable's Group.
                        if (currentGroup == null || currentGroup.Title != variableViewModel.Group)
                        {
                            // Variable is in a new group
                            currentGroup = new VariableTreeGroupViewModel(variableViewModel.Group);
                            VariablesTree.Add(currentGroup);
                        }

                        currentGroup.Children.Add(new VariableListViewModel(variableViewModel, currentGroup));
                    }
                    else
                    {
                        // Flat items get no parent. Later handlers detect this through a null
                        // Parent and work on VariablesTree instead.
                        VariablesTree.Add(new VariableListViewModel(variableViewModel, null));
                    }
                }
            }
        }

        public ObservableCollection<TreeViewItemViewModel> VariablesTree
        {
            get => (ObservableCollection<TreeViewItemViewModel>)GetValue(VariablesProperty);
            set => SetValue(VariablesProperty, value);
        }

        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Selecting a group node, or nothing, disables all four buttons.
            if (e.NewValue is VariableListViewModel)
            {
                InsertButton.IsEnabled = true; // if something is selected then you may insert it regardless of if you can add/edit/delete it too
                // UserInput items allow adding, ComputerName items only insertion, and Other items
                // editing and deleting. Any other VariableType value leaves Add, Edit and Delete
                // as they were.
                switch ((e.NewValue as VariableListViewModel).Type)
                {
                    case VariableType.UserInput:
                        AddButton.IsEnabled = true;
                        EditButton.IsEnabled = false;
                        DeleteButton.IsEnabled = false;
                        break;
                    case VariableType.ComputerName:
                        AddButton.IsEnabled = false;
                        EditButton.IsEnabled = false;
                        DeleteButton.IsEnabled = false;
                        break;
                    case VariableType.Other:
                        AddButton.IsEnabled = false;
                        EditButton.IsEnabled = true;
                        DeleteButton.IsEnabled = true;
                        break;
                }
            }
            else
            {
                AddButton.IsEnabled = false;
                EditButton.IsEnabled = false;
                DeleteButton.IsEnabled = false;
                InsertButton.IsEnabled = false;
            }
        }

        private VariableViewModel AddNewVariable()
        {
            // Works only when a UserInput variable is selected. That variable and the owning
            // window are passed to CreateNewUserVariableUsingWindow, and a null result means
            // nothing is added and null is returned.
            if (VariableTreeView.SelectedItem is VariableListViewModel)
            {
                TreeViewItemViewModel variableGroup = (VariableTreeView.SelectedItem as VariableListViewModel).Parent;
                VariableViewModel selectedVariable = (VariableTreeView.SelectedItem as VariableListViewModel).VariableViewModel;

                if (selectedVariable.Type == VariableType.UserInput)
                {
                    VariableViewModel newVariableViewModel = (Application.Current as App).Variables.CreateNewUserVariableUsingWindow(selectedVariable, Window.GetWindow(this));
                    if (newVariableViewModel != null)
                    {
                        VariableListViewModel newVariableTreeItem = new VariableListViewModel(newVariableViewModel, variableGroup);

                        // The new item joins the selected item's group, or the top level when the
                        // tree is flat.
                        if (variableGroup != null)
                        {
                            variableGroup.Children.Add(newVariableTreeItem);
                        }
                        else
                        {
                            VariablesTree.Add(newVariableTreeItem);
                        }

                        // The new item is selected and focused in the tree, then appended to the
                        // caller's collection, so InsertVariableButtonClick can return it at once.
                        newVariableTreeItem.IsSelected = true;
                        VariableTreeView.Focus();
                        variables.Add(newVariableViewModel);

                        return newVariableViewModel;
                    }
                }
            }

            return null;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AddNewVariable();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (VariableTreeView.SelectedItem is VariableListViewModel)
            {
                VariableViewModel selectedVariable = (VariableTreeView.SelectedItem as VariableListViewModel).VariableViewModel;
                // Only Other variables can be deleted, and only after DeleteUsedVariableWarning
                // finds no rule using them.
                if (selectedVariable.Type == VariableType.Other)
                {
                    if (this.DeleteUsedVariableWarning(selectedVariable))
                    {
                        TreeViewItemViewModel toDelete = VariableTreeView.SelectedItem as VariableListViewModel;
                        if (toDelete.Parent != null)
                        {
                            // Select next item before deleting
                            TreeViewItemViewModel parent = toDelete.Parent;
                            int index = parent.Children.IndexOf(toDelete);

                            // With siblings [a,b,c], deleting b (index 1) checks that Count 3 is
                            // greater than 2 and selects c before RemoveAt(1). Deleting the last
                            // sibling moves no selection.
                            if (parent.Children.Count() > index + 1 && parent.Children[index + 1] is VariableListViewModel)
                            {
                                parent.Children[index + 1].IsSelected = true;
                            }

                            parent.Children.RemoveAt(index);
                        }
                        else
                        {
                            // Flat items have no parent, so they are removed from the top-level
                            // collection.
                            VariablesTree.Remove(toDelete);
                        }

                        // Remove the variable from the variables
                        variables.Remove(selectedVariable);

                        VariableTreeView.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Collects the descriptions of rules in the controller's RuleItems that use this
        /// variable's Id. The HashSet means rules with identical descriptions are listed once. Any
        /// match shows a message box listing one rule per indented line and returns false to block
        /// deletion.
        /// </summary>
        private bool DeleteUsedVariableWarning(VariableViewModel variableViewModel)
        {
            var variableNameList = new HashSet<string>();

            var controller = (Application.Current as App).Controller;
            var rules = RuleIterator.GetRulesUsingVariable(controller.RuleItems, variableViewModel.Id);

            foreach(var rule in rules)
                variableNameList.Add(rule.Description);

            if (variableNameList.Count > 0)
            {
                string message = "This variable is in use. Please remove the variable from these rules before deleting it:\n\n   " + string.Join("\r\n   ", variableNameList);
                MessageBox.Show(this, message, "Cannot delete used variable", MessageBoxButton.OK);

                return false;  // do not delete
            }

            // this variable id is not used in any rules so we allow deletion
            return true;
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            if (VariableTreeView.SelectedItem is VariableListViewModel)
            {
                VariableListViewModel selectedTreeViewItem = VariableTreeView.SelectedItem as VariableListViewModel;
                // Grouped items live in their parent's Children, and flat items in VariablesTree.
                ObservableCollection<TreeViewItemViewModel> variableCollection = selectedTreeViewItem.Parent?.Children ?? VariablesTree;

                VariableViewModel selectedVariable = selectedTreeViewItem.VariableViewModel;
                if (selectedVariable.Type == VariableType.Other)
                {
                    // The edit returns a clone, which replaces the original at the same index in
                    // the caller's collection.
                    VariableViewModel newVariableViewModel = (Application.Current as App).Variables.EditVariableAsClone(selectedVariable, Window.GetWindow(this));

                    // Update variables list with new variable
                    int index = variables.IndexOf(selectedVariable);
                    variables[index] = newVariableViewModel;

                    // Update variables tree with new variable
                    index = variableCollection.IndexOf(selectedTreeViewItem);
                    // A fresh tree item with the same parent replaces the old one, so the tree
                    // shows the cloned view model instead of the original.
                    variableCollection[index] = new VariableListViewModel(newVariableViewModel, selectedTreeViewItem.Parent);
                }
            }
        }

        private void InsertVariableButtonClick(object sender, RoutedEventArgs e)
        {
            if (VariableTreeView.SelectedItem is VariableListViewModel)
            {
                VariableViewModel selectedVariable = (VariableTreeView.SelectedItem as VariableListViewModel).VariableViewModel;
                // Choosing a UserInput entry does not return that entry. A new variable is created
                // from it first, and nothing happens if creation yields null.
                if (selectedVariable.Type == VariableType.UserInput)
                {
                    var variableViewModel = AddNewVariable();   // Add variable also selects result here
                    if (variableViewModel != null)
                    {
                        SelectedVariable = variableViewModel;
                        VariableSelected?.Invoke(this, SelectedVariable);
                        Close();
                    }
                }
                else
                {
                    // Other and ComputerName variables are returned as they are.
                    SelectedVariable = selectedVariable;
                    VariableSelected?.Invoke(this, SelectedVariable);
                    Close();
                }
            }
        }

        public event EventHandler<VariableViewModel> VariableSelected;       // VariableViewModel is Selected variable
        public event EventHandler VariableNotSelected;

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            // VariableNotSelected is raised with null event data before the window closes.
            VariableNotSelected?.Invoke(this, null);
            Close();
        }
    }
}
