/*
 * Drives one node of the condition tree: the user picks a condition type from a dropdown, the node
 * creates a fresh model condition of that type, and a matching editor view model is built for it
 * by reflection. Root nodes offer the registered root conditions; child nodes offer primary
 * variable conditions, an "Other..." entry that opens a variable picker, and the list condition
 * types. For All/Any lists the node's Children hold one switcher per member plus a trailing add
 * item, and edits to Children are mirrored into the model list. Property changes in a child make
 * its parent rebuild its list, so changes propagate up to the root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using FileJuggler.Controls;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels.Conditions
{
    public class ConditionSwitcherViewModel : TreeViewItemViewModel
    {
        /// <summary>
        /// Registry entries for every variable that has a condition type, plus any picked through
        /// "Other..."; only built for child nodes, so it is null at the root.
        /// </summary>
        private readonly List<RegisteredVariableConditionViewModel> allRegisteredVariableConditions;
        private readonly ViewModelServices viewModelServices;
        private RegisteredClassViewModel selectedCondition;
        /// <summary>
        /// Backups of replaced conditions keyed by their type; the All/Any entries are read back
        /// when switching between the two list types.
        /// </summary>
        private readonly Dictionary<Type, Condition> conditionBackup = new Dictionary<Type, Condition>();
        /// <summary>
        /// Backups of replaced variable conditions keyed by variable id; a later switch away from a
        /// condition on the same variable overwrites the entry.
        /// </summary>
        private readonly Dictionary<Guid, VariableCondition> variableConditionBackup = new Dictionary<Guid, VariableCondition>();

        /// <summary>
        /// A null parent makes this the root node, which changes both the dropdown contents and
        /// whether changes are pushed to a parent.
        /// </summary>
        public ConditionSwitcherViewModel(ConditionSwitcherViewModel parent, Condition condition, ViewModelServices viewModelServices) : base(parent)
        {
            Condition = condition ?? throw new ArgumentNullException(nameof(condition));
            this.viewModelServices = viewModelServices;

            IsChild = parent != null;
            if (!IsChild)
            {
                RegisteredConditionsDropdown = new ObservableCollection<RegisteredClassViewModel>(viewModelServices.RegisteredClassesAccessor.Conditions.RootConditions);
            }
            else
            {
                // Only variables that declare a condition type can back a condition, so others
                // never appear here.
                allRegisteredVariableConditions = new List<RegisteredVariableConditionViewModel>();
                foreach (var variableViewModel in this.viewModelServices.RegisteredClassesAccessor.VariableViewModels)
                {
                    if (variableViewModel.ConditionType != null)
                    {
                        allRegisteredVariableConditions.Add(new RegisteredVariableConditionViewModel(variableViewModel));
                    }
                }

                // Only primary entries are shown up front, ordered by GroupOrder then Order; a
                // non-primary entry appears only once selected, see UpdateSelectedCondition.
                RegisteredConditionsDropdown = new ObservableCollection<RegisteredClassViewModel>(allRegisteredVariableConditions.Where(r => r.Primary).OrderBy(r => r.GroupOrder).ThenBy(r => r.Order).ToList());
                RegisteredConditionsDropdown.Add(new OtherVariableConditionViewModel("Other..."));

                // List condition types are appended after "Other..." so a child can become a
                // nested All/Any group.
                foreach (var conditionViewModel in this.viewModelServices.RegisteredClassesAccessor.Conditions.RootConditions.Where(c => c.Type.IsSubclassOf(typeof(ConditionList))))
                {
                    RegisteredConditionsDropdown.Add(conditionViewModel);
                }
            }

            // The dropdown must exist before the selection is matched against it, and the editor
            // is built last from the given condition.
            UpdateSelectedCondition();
            CreateConditionViewModel();
        }

        /// <summary>
        /// Finds the dropdown entry for the current condition and stores it in the field directly,
        /// bypassing ChangeCurrentCondition so no new condition is created.
        /// </summary>
        private void UpdateSelectedCondition()
        {
            RegisteredClassViewModel newSelectedCondition;
            if (Condition is VariableCondition)
            {
                newSelectedCondition = allRegisteredVariableConditions.Find(r => r.VariableViewModel.Id == (Condition as VariableCondition).VariableId);
                // A non-primary variable is not in the dropdown, so every non-primary entry is
                // removed and this one is inserted just before "Other...". Example: [A, B,
                // Other..., All, Any] with X selected becomes [A, B, X, Other..., All, Any];
                // choosing Y later replaces X.
                if (!RegisteredConditionsDropdown.Contains(newSelectedCondition))
                {
                    // Walks backwards so RemoveAt does not shift the entries still to be visited.
                    for (var i = RegisteredConditionsDropdown.Count - 1; i >= 0; i--)
                    {
                        var condition = RegisteredConditionsDropdown[i] as RegisteredVariableConditionViewModel;
                        if (condition == null)
                        {
                            continue;
                        }

                        if (!condition.Primary)
                        {
                            RegisteredConditionsDropdown.RemoveAt(i);
                        }
                    }
                    RegisteredConditionsDropdown.Insert(RegisteredConditionsDropdown.IndexOf(RegisteredConditionsDropdown.First(c => c is OtherVariableConditionViewModel)), newSelectedCondition);
                }
            }
            else
            {
                // Other conditions match on exact runtime type; no match leaves the selection
                // null.
                newSelectedCondition = RegisteredConditionsDropdown.FirstOrDefault(c => c.Type == Condition.GetType());
            }

            selectedCondition = newSelectedCondition;
        }

        public RuleViewModels.RuleViewModel OwnerRule { get; set; }

        public ObservableCollection<RegisteredClassViewModel> RegisteredConditionsDropdown { get; }

        public RegisteredClassViewModel SelectedCondition
        {
            get
            {
                return selectedCondition;
            }
            set
            {
                // The old selection is passed along so a cancelled variable pick can restore it;
                // the field is updated only after the switch.
                ChangeCurrentCondition(value, selectedCondition);
                selectedCondition = value;
            }
        }

        public Condition Condition { get; private set; }
        public ConditionViewModel ConditionViewModel { get; private set; }

        /// <summary>
        /// Backs up the current condition, replaces it with a new instance of the chosen class,
        /// rebuilds the editor and child nodes, and notifies bindings.
        /// </summary>
        private void ChangeCurrentCondition(RegisteredClassViewModel newConditionClass, RegisteredClassViewModel existingConditionClass)
        {
            if (Condition is VariableCondition)
            {
                var variableConditionGuid = (Condition as VariableCondition).VariableId;
                variableConditionBackup[variableConditionGuid] = (VariableCondition)Condition.Clone();
            } 
            else
            {
                conditionBackup[Condition.GetType()] = (Condition)Condition.Clone();
            }
            if (newConditionClass is RegisteredVariableConditionViewModel)
            {
                var variableViewModel = (RegisteredVariableConditionViewModel)newConditionClass;
                // The variable's condition type is created through its parameterless constructor
                // and then bound to the variable by id.
                Condition = (VariableCondition)Activator.CreateInstance(variableViewModel.VariableViewModel.ConditionType);
                (Condition as VariableCondition).VariableId = variableViewModel.VariableViewModel.Id;
            }
            else if (newConditionClass is OtherVariableConditionViewModel)
            {
                // The picker is shown modelessly, so Condition is left as it is here and the steps
                // below rebuild the editor for the current condition; the replacement happens
                // later in SelectOtherVariable.
                var selectVariableWindow = new SelectVariableWindow(viewModelServices.RegisteredClassesAccessor.VariableViewModels, SelectVariableFilter.ConditionVariables);
                selectVariableWindow.Owner = (App.Current as App).MainWindow;
                selectVariableWindow.VariableSelected += (sender, newVariableViewModel) =>
                {
                    SelectOtherVariable(newVariableViewModel);
                };
                selectVariableWindow.VariableNotSelected += (sender, args) =>
                {
                    // On cancel the previous selection is written back, undoing the assignment the
                    // SelectedCondition setter made after ChangeCurrentCondition returned.
                    selectedCondition = existingConditionClass;
                    OnPropertyChanged("SelectedCondition");
                };
                selectVariableWindow.Show();
            }
            else
            {
                Condition = (Condition)Activator.CreateInstance(newConditionClass.Type);
            }
            // Switching directly between All and Any carries the members across: the list just
            // backed up above is the other type, and clones of its members fill the new list.
            // Example: All[a, b] switched to Any gives Any[a', b'].
            if (newConditionClass.Type == typeof(ConditionListAll) && conditionBackup.ContainsKey(typeof(ConditionListAny)))
            {
                foreach (var backupPart in (conditionBackup[typeof(ConditionListAny)] as ConditionListAny).Conditions)
                {
                    (Condition as ConditionListAll).Conditions.Add((Condition)backupPart.Clone());
                }
            }

            if (newConditionClass.Type == typeof(ConditionListAny) && conditionBackup.ContainsKey(typeof(ConditionListAll)))
            {
                foreach (var backupPart in (conditionBackup[typeof(ConditionListAll)] as ConditionListAll).Conditions)
                {
                    (Condition as ConditionListAny).Conditions.Add((Condition)backupPart.Clone());
                }
            }

            // The editor and Children are rebuilt before notifying, so bindings read the new ones.
            CreateConditionViewModel();

            OnPropertyChanged("Condition");
            OnPropertyChanged("ConditionViewModel");
        }

        /// <summary>
        /// Runs when the picker reports a variable: builds a condition for it, registers the
        /// variable so UpdateSelectedCondition can find it, and places it in the dropdown before
        /// "Other...".
        /// </summary>
        private void SelectOtherVariable(VariableViewModel newVariableViewModel)
        {
            Condition = (VariableCondition)Activator.CreateInstance(newVariableViewModel.ConditionType);
            (Condition as VariableCondition).VariableId = newVariableViewModel.Id;

            if (!allRegisteredVariableConditions.Exists(r => r.VariableViewModel.Id == newVariableViewModel.Id))
            {
                allRegisteredVariableConditions.Add(new RegisteredVariableConditionViewModel(newVariableViewModel));
            }

            UpdateSelectedCondition();
            CreateConditionViewModel();

            OnPropertyChanged("RegisteredConditions");
            OnPropertyChanged("SelectedCondition");
            OnPropertyChanged("Condition");
            OnPropertyChanged("ConditionViewModel");
        }

        /// <summary>
        /// Looks up the editor type registered for the exact condition type and creates it with the
        /// (Condition, ViewModelServices) pair, so each editor class needs a constructor taking
        /// those two arguments; an unregistered type throws.
        /// </summary>
        private void CreateConditionViewModel()
        {
            Type conditionClass = null;
            if (viewModelServices.RegisteredClassesAccessor.Conditions.ViewModels.ContainsKey(Condition.GetType()))
            {
                conditionClass = viewModelServices.RegisteredClassesAccessor.Conditions.ViewModels[Condition.GetType()];
            }
            if (conditionClass == null)
            {
                throw new Exception("No ViewModel found for this condition type:" + Condition.GetType());
            }
            else
            {
                ConditionViewModel = (ConditionViewModel)Activator.CreateInstance(conditionClass, new object[] { Condition, viewModelServices });
                // Relays editor changes as a change of this node, which through the override below
                // also resyncs the parent list.
                ConditionViewModel.PropertyChanged += ConditionViewModel_PropertyChanged;
            }

            // Unhooked while rebuilding: Clear would raise a reset that empties the model list
            // before the loop below reads it, and each Add would insert the member into the model
            // a second time.
            Children.CollectionChanged -= ChildrenChanged;
            Children.Clear();
            if (IsList)
            {
                foreach (var conditionBit in (Condition as ConditionList).Conditions)
                {
                    var conditionBitViewModel = new ConditionSwitcherViewModel(this, conditionBit, viewModelServices);
                    Children.Add(conditionBitViewModel);
                }

                // The add item stays last, since CreateChildCondition inserts before it; it is
                // added before rehooking so ChildrenChanged does not see it.
                Children.Add(new AddConditionViewModel(this));
                Children.CollectionChanged += ChildrenChanged;
            }
        }

        private void ConditionViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("ConditionViewModel");
        }

        public bool IsChild { get; private set; }
        /// <summary>
        /// Exact type checks: other ConditionList subclasses are not treated as lists here.
        /// </summary>
        private bool IsList { get { return Condition.GetType() == typeof(ConditionListAll) || Condition.GetType() == typeof(ConditionListAny); } }

        /// <summary>
        /// Rebuilds the model list from the switcher children in their current order, skipping the
        /// add item; does nothing for non-list conditions.
        /// </summary>
        public void UpdateAllChildren()
        {
            if (!IsList)
            {
                return;
            }

            ConditionList conditionList = (ConditionList)Condition;
            conditionList.Conditions.Clear();
            foreach (var child in Children)
            {
                if (child.GetType() == typeof(ConditionSwitcherViewModel))
                {
                    ConditionSwitcherViewModel c = (ConditionSwitcherViewModel)child;
                    conditionList.Conditions.Add(c.Condition);
                }
            }

            OnPropertyChanged("Children");
        }

        /// <summary>
        /// Mirrors single adds and removes into the model list; any other action (reset, move,
        /// replace) rebuilds it through UpdateAllChildren.
        /// </summary>
        private void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsList)
            {
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ConditionSwitcherViewModel childViewModel in e.NewItems)
                {
                    // Example: Children [c0, c1, add] with two members; inserting at index 2 gives
                    // NewStartingIndex 2, equal to the count, so the condition is appended.
                    if (e.NewStartingIndex >= (Condition as ConditionList).Conditions.Count)
                    {
                        (Condition as ConditionList).Conditions.Add(childViewModel.Condition);
                    }
                    else
                    {
                        (Condition as ConditionList).Conditions.Insert(e.NewStartingIndex, childViewModel.Condition);
                    }
                }
                OnPropertyChanged("Children");
            } 
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ConditionSwitcherViewModel childViewModel in e.OldItems)
                {
                    (Condition as ConditionList).Conditions.Remove(childViewModel.Condition);
                }
                OnPropertyChanged("Children");
            }
            else
            {
                UpdateAllChildren();
            }

            OnPropertyChanged("AvailableVariables");
        }

        /// <summary>
        /// Adds a member before the trailing add item: a clone of the last member if there is one,
        /// otherwise a text condition on the file name variable. Example: Children [c0, c1, add]
        /// has Count 3, so c1's condition is cloned and inserted at index 2.
        /// </summary>
        public void CreateChildCondition()
        {
            if (!IsList)
            {
                return;
            }

            if (Children.Count >= 2)
            {
                Children.Insert(Children.Count - 1, new ConditionSwitcherViewModel(this, (Condition)(Children[Children.Count-2] as ConditionSwitcherViewModel).Condition.Clone(), viewModelServices));
            }
            else
            {
                var textVariableCondition = new TextVariableCondition();

                var fileNameVariableViewModel = viewModelServices.RegisteredClassesAccessor.VariableViewModels.FirstOrDefault(vm => vm.Variable.GetType() == typeof(FileJugglerCore.Variables.FileNameAndPath.FileNameVariable));
                textVariableCondition.VariableId = fileNameVariableViewModel.Id;
                
                Children.Insert(Children.Count - 1, new ConditionSwitcherViewModel(this, textVariableCondition, viewModelServices));
            }
        }

        /// <summary>
        /// A child first rewrites its parent's list from the parent's children; that call raises
        /// Children on the parent, which repeats the step one level up until the root.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (IsChild)
            {
                (Parent as ConditionSwitcherViewModel).UpdateAllChildren();
            }

            base.OnPropertyChanged(propertyName);
        }
    }
}
