/*
 * Edits a single action and lets the user switch it to any type registered in
 * AppConfig.RegisteredActions. It keeps a clone per type, so switching back to a type restores the
 * earlier edits. The type-specific editor is built by reflection from AppConfig.ActionViewModels
 * and receives the action and this object. Each property change in that editor calls
 * DescendantChanged, which raises DescendantViewModel here so that bindings refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FileJugglerCore;
using FileJugglerCore.Actions;

namespace FileJuggler.ViewModels.Actions
{
    /// <summary>
    /// Base for type-specific action editors. On every property change it tells the owning
    /// BaseActionViewModel before raising its own event.
    /// </summary>
    public abstract class DescendantActionViewModel : BaseViewModel
    {
        protected BaseAction SendTo;
        protected BaseActionViewModel ParentViewModel;

        public DescendantActionViewModel(BaseAction sendTo, BaseActionViewModel parentViewModel)
        {
            SendTo = sendTo;
            ParentViewModel = parentViewModel;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            ParentViewModel.DescendantChanged();
            base.OnPropertyChanged(propertyName);
        }
    }

    public class BaseActionViewModel : BaseViewModel
    {
        private readonly BindingList<RegisteredClassViewModel> registeredActions = new BindingList<RegisteredClassViewModel>();
        /// <summary>
        /// Keyed by concrete action type. Holds a clone of the last state of each type the user has
        /// switched away from.
        /// </summary>
        private readonly Dictionary<Type, BaseAction> actionBackup = new Dictionary<Type, BaseAction>();

        private BaseAction action;
        private int registeredActionsSelectedIndex;
        private object descendantViewModel;

        public BaseActionViewModel(BaseAction action)
        {
            this.action = action;

            // registeredActions mirrors the AppConfig list entry for entry and in the same order,
            // so an index names the same type in both. If no registered type matches the action,
            // the selected index stays 0.
            for (int i = 0, n = AppConfig.RegisteredActions.Count; i < n; i++)
            {
                RegisteredClass regAction = AppConfig.RegisteredActions[i];
                registeredActions.Add(new RegisteredClassViewModel(regAction));

                if (regAction.Type == this.action.GetType())
                {
                    registeredActionsSelectedIndex = AppConfig.RegisteredActions.IndexOf(regAction);
                }
            }

            CreateDescendantViewModel();
        }

        public BaseAction Action
        {
            get
            {
                return action;
            }
        }

        public BindingList<RegisteredClassViewModel> RegisteredActions
        {
            get
            {
                return registeredActions;
            }
        }

        public int RegisteredActionsSelectedIndex
        {
            get
            {
                return registeredActionsSelectedIndex;
            }
            set
            {
                // Setting the same index again does nothing, so a repeated combo selection does
                // not replace the live action with a copy.
                if (value != registeredActionsSelectedIndex)
                {
                    ChangeCurrentAction(registeredActions[value]);
                    registeredActionsSelectedIndex = value;
                }
            }
        }

        public object DescendantViewModel
        {
            get
            {
                return descendantViewModel;
            }
        }

        private void ChangeCurrentAction(RegisteredClassViewModel newActionClass)
        {
            // The outgoing action is cloned before it is replaced, and the restored backup is
            // cloned again, so a backup never shares an object with the live action. Example of
            // switching A to B to A: A's state is saved and B is created new. Then B is saved, and
            // A comes back as a clone of its saved state.
            actionBackup[action.GetType()] = (BaseAction) action.Clone();
            Type type = newActionClass.Type;
            if (actionBackup.ContainsKey(type))
            {
                action = (BaseAction) actionBackup[type].Clone();
            }
            else
            {
                // A type seen for the first time is built through its public parameterless
                // constructor.
                action = (BaseAction) Activator.CreateInstance(type);
            }

            OnPropertyChanged("Action");

            CreateDescendantViewModel();
        }

        private void CreateDescendantViewModel()
        {
            Type viewModel = null;
            if (AppConfig.ActionViewModels.ContainsKey(action.GetType()))
            {
                viewModel = AppConfig.ActionViewModels[action.GetType()];
            }

            // A registered action type with no editor mapping stops the switch with an exception.
            // In that case the action field already holds the new type.
            if (viewModel == null)
            {
                throw new Exception("No ViewModel found for this action type: " + action.GetType());
            }

            // Activator picks the editor constructor that matches the argument types (the action,
            // then this view model), which is the shape DescendantActionViewModel takes.
            descendantViewModel = Activator.CreateInstance(viewModel, action, this);
            OnPropertyChanged("DescendantViewModel");
        }

        public void DescendantChanged()
        {
            OnPropertyChanged("DescendantViewModel");
        }
    }
}
