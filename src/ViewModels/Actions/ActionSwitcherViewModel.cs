/*
 * Lets the user switch the kind of action being edited without losing the settings already entered
 * for each kind. The constructor selects the registered entry matching the action's runtime type
 * and builds a type-specific editor view model for it. Setting SelectedAction snapshots the
 * current action under its type. It then restores a clone of an earlier snapshot for the new type,
 * or creates a fresh instance, and rebuilds the editor. The editor's ActionModified event is
 * passed on as a DescendantViewModel change notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using FileJuggler.Controls;
using FileJuggler.RegisteredClasses;
using FileJuggler.ViewModels.Conditions;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;
using Action = FileJugglerCore.Actions.Action;

namespace FileJuggler.ViewModels.Actions
{
	public class ActionSwitcherViewModel : BaseViewModel
	{
		#region Declarations
		ViewModelServices viewModelServices;
		RegisteredClassViewModel selectedAction;
		/// <summary>
		/// Maps each action runtime type to a clone of its last state, saved when the user switched
		/// away from it. Switching back to that type restores those edits.
		/// </summary>
		readonly Dictionary<Type, Action> actionBackup = new Dictionary<Type, Action>();
		#endregion Declarations

		#region Constructor
		public ActionSwitcherViewModel(Action action, ViewModelServices viewModelServices)
		{

			this.viewModelServices = viewModelServices;
			Action = action;
			// First throws if no registered action has exactly this runtime type.
			selectedAction = RegisteredActions.First(c => c.Type == action.GetType());
			// Assigning the field rather than the property means no snapshot is taken and no
			// switch happens during construction.
			CreateDescendantViewModel();
		}
		#endregion Constructor

		#region Public members
		public Action Action { get; private set; }
		public RegisteredActions RegisteredActions
		{
			get
			{
				return viewModelServices.RegisteredClassesAccessor.Actions;
			}
		}
		public RegisteredClassViewModel SelectedAction
		{
			get
			{
				return selectedAction;
			}
			set
			{
				selectedAction = value;
				ChangeCurrentAction(value);
			}
		}
		public ActionViewModel DescendantViewModel { get; private set; }
		#endregion Public members

		#region Private members
		private void ChangeCurrentAction(RegisteredClassViewModel newActionClass)
		{
			// Cloned so that later edits to the live action cannot alter the snapshot. Example:
			// edit a move action, switch to copy, switch back, and the move settings return.
			actionBackup[Action.GetType()] = (Action)Action.Clone();
			Type newActionType = newActionClass.Type;
			if (actionBackup.ContainsKey(newActionType))
			{
				// Cloned again so the stored snapshot stays intact while the restored copy is
				// being edited.
				Action = (Action)actionBackup[newActionType].Clone();
			}
			else
			{
				// The action type needs a public parameterless constructor.
				Action = (Action)Activator.CreateInstance(newActionType);
			}
			OnPropertyChanged("Action");
			// Must run after Action is reassigned, because the editor is built around the current
			// Action.
			CreateDescendantViewModel();
		}
		private void CreateDescendantViewModel()
		{
			Type viewModelType = null;
			if (RegisteredActions.ViewModels.ContainsKey(Action.GetType()))
			{
				viewModelType = RegisteredActions.ViewModels[Action.GetType()];
			}
			if (viewModelType == null)
			{
				throw new Exception("No ViewModel found for this action type: " + Action.GetType());
			}
			// The resolved view model type must have a constructor taking the action and the
			// services, in that order.
			DescendantViewModel = (ActionViewModel)Activator.CreateInstance(viewModelType, Action, viewModelServices);
			DescendantViewModel.ActionModified += DescendantViewModelActionModified;
			OnPropertyChanged("DescendantViewModel");
		}
		private void DescendantViewModelActionModified(object sender, EventArgs e)
		{
			OnPropertyChanged("DescendantViewModel");
		}
		#endregion Private members
	}
}
