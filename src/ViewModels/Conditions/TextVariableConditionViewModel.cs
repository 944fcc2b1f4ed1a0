/*
 * Edits a text search condition whose search value is either literal text or the value of a
 * variable. The constructor builds the list of choices in this order: a literal-text entry, each
 * eligible registered variable, an "Other" entry, and possibly a preselected extra entry. It then
 * matches the condition's stored variable id against that list. Setting SearchVariable writes the
 * search type and id to the condition. A choice may first open a window to create a manual
 * variable or to pick another one. The creatingNewVariable flag keeps collection rebuilds and
 * nested selections from re-entering the setter. The visibility properties derive what the view
 * shows from the expression type and the kind of entry selected.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using FileJugglerCore.Conditions;
using FileJugglerCore.Variables;
using FileJuggler.ViewModels.Variables;
using FileJuggler.Controls;
using FileJuggler.RegisteredClasses;

namespace FileJuggler.ViewModels.Conditions
{
	public class TextVariableConditionViewModel : ConditionViewModel
	{
		#region Declarations
		readonly TextVariableCondition textVariableCondition;
		/// <summary>
		/// Fixed entry that stands for literal text. It is also the fallback selection when
		/// creating a new variable is cancelled.
		/// </summary>
		readonly SearchVariableViewModel TextSearchVariableViewModel;
		SearchVariableViewModel searchVariable;
		/// <summary>
		/// While true, the SearchVariable setter ignores assignments. This stops a bound selector
		/// that reacts to collection changes from starting another creation or selection.
		/// </summary>
		bool creatingNewVariable;
		#endregion Declarations

		#region Construcor
		public TextVariableConditionViewModel(FileJugglerCore.Conditions.Condition condition, ViewModelServices viewModelServices) : base(condition, viewModelServices)
		{
			textVariableCondition = (TextVariableCondition)condition;
			EditSelectedVariableCommand = new RelayCommand(EditSelectedVariable) { IsEnabled = true };

			SearchVariables = new ObservableCollection<SearchVariableViewModel>();
			TextSearchVariableViewModel = new SearchVariableViewModel(SearchVariableViewModelKind.Text);
			SearchVariables.Add(TextSearchVariableViewModel);
			List<Type> variableTypes = RegisteredVariables.GetAvailableSearchVariables().ToList();
			// Lists variables whose runtime type is an available search variable type, except
			// user-input ones.
			foreach (VariableViewModel variableViewModel in viewModelServices.RegisteredClassesAccessor.VariableViewModels.Where(v => variableTypes.Contains(v.Variable.GetType()) && v.Type != VariableType.UserInput))
			{
				var searchVariableViewModel = new SearchVariableViewModel(variableViewModel, SearchVariableViewModelKind.Variable);
				SearchVariables.Add(searchVariableViewModel);
				// Guid.Empty means no variable is stored, so it is never matched.
				if (textVariableCondition.SearchVariableId != Guid.Empty && variableViewModel.Id == textVariableCondition.SearchVariableId)
				{
					searchVariable = searchVariableViewModel;
				}
			}
			SearchVariables.Add(new SearchVariableViewModel(SearchVariableViewModelKind.Other));

			// Reached when the stored id was not among the listed variables.
			if (SearchVariable == null)
			{
				// No stored id, or a literal-text search type, selects the literal-text entry.
				if (textVariableCondition.SearchVariableId == Guid.Empty || textVariableCondition.SearchType == TextSearchType.Text)
				{
					searchVariable = TextSearchVariableViewModel;
				}
				else
				{
					// Otherwise the id is looked up among all registered view models; if found, it
					// is appended as a preselected extra entry.
					VariableViewModel otherVariableViewModel = viewModelServices.RegisteredClassesAccessor.VariableViewModels.FirstOrDefault(v => v.Id == textVariableCondition.SearchVariableId);
					if (otherVariableViewModel != null)
					{
						var searchVariableViewModel = new SearchVariableViewModel(otherVariableViewModel, SearchVariableViewModelKind.SelectedOther);
						SearchVariables.Add(searchVariableViewModel);
						searchVariable = searchVariableViewModel;
					}
					else
					{
						// The id refers to no known variable, so the condition is reset to a
						// case-insensitive contains search with empty text. The selection stays
						// null, so the text box shows and the edit button stays hidden.
						textVariableCondition.ExpressionType = TextSearchExpressionType.CaseInsensitiveContainsString;
						textVariableCondition.SearchText = "";
					}
				}
			}
		}
		#endregion Construcor

		#region Public Members
		public IEnumerable<EnumValueDescription> ExpressionTypeList
		{
			get
			{
				// Rebuilds the value and description list each time it is read.
				return EnumHelper.GetAllValuesAndDescription<TextSearchExpressionType>();
			}
		}

		public TextSearchExpressionType ExpressionType
		{
			get
			{
				return textVariableCondition.ExpressionType;
			}
			set
			{
				textVariableCondition.ExpressionType = value;
				OnPropertyChanged("ExpressionType");
				// These visibilities depend on the expression type, so they are recomputed here.
				OnPropertyChanged("TextBoxVisibility");
				OnPropertyChanged("EditButtonVisibility");
				OnPropertyChanged("SearchVariableVisible");
			}
		}
		public string SearchText
		{
			get
			{
				return textVariableCondition.SearchText;
			}
			set
			{
				textVariableCondition.SearchText = value;
				OnPropertyChanged("SearchText");
			}
		}
		public Visibility SearchVariableVisible
		{
			get
			{
				// Regular expressions hide the variable picker, because the search then uses no
				// variable.
				if (ExpressionType == TextSearchExpressionType.RegularExpression)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}
		public Visibility TextBoxVisibility
		{
			get
			{
				// Hidden for regular expressions and for any variable entry; shown for literal
				// text or when nothing is selected. Example: a Variable-kind entry gives
				// Collapsed.
				if (ExpressionType == TextSearchExpressionType.RegularExpression)
				{
					return Visibility.Collapsed;
				}
				if (SearchVariable == null)
				{
					return Visibility.Visible;
				}
				if (SearchVariable.Kind != SearchVariableViewModelKind.Text)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}
		public Visibility EditButtonVisibility
		{
			get
			{
				// Shown only for an extra preselected entry, and only outside regular-expression
				// mode.
				if (ExpressionType == TextSearchExpressionType.RegularExpression)
				{
					return Visibility.Collapsed;
				}
				if (SearchVariable == null)
				{
					return Visibility.Collapsed;
				}
				if (SearchVariable.Kind != SearchVariableViewModelKind.SelectedOther)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}
		public RelayCommand EditSelectedVariableCommand { get; private set; }

		public ObservableCollection<SearchVariableViewModel> SearchVariables { get; set; }
		public SearchVariableViewModel SearchVariable
		{
			get
			{
				return searchVariable;
			}
			set
			{
				if (creatingNewVariable)
				{
					return;
				}
				// Picking a Manual-type variable entry opens a creation window for a new variable
				// of that type instead of selecting the entry. The result is the new variable's
				// entry, or the literal-text entry if creation is cancelled.
				if (value.Kind == SearchVariableViewModelKind.Variable && value.VariableViewModel?.Type == VariableType.Manual)
				{
					creatingNewVariable = true;
					searchVariable = CreateNewVariableOfType(value);
					creatingNewVariable = false;
				}
				else if (value.Kind == SearchVariableViewModelKind.Other)
				{
					// The picker window is non-modal, so the current selection stays and is
					// written back below; the picked variable arrives later through the window's
					// events.
					SelectOtherVariable(searchVariable);
				}
				else
				{
					searchVariable = value;
				}
				// Literal text clears the stored id; every other kind stores the selected entry's
				// id as a variable-value search.
				if (searchVariable.Kind == SearchVariableViewModelKind.Text)
				{
					textVariableCondition.SearchType = TextSearchType.Text;
					textVariableCondition.SearchVariableId = Guid.Empty;
				}
				else
				{
					textVariableCondition.SearchType = TextSearchType.VariableValue;
					textVariableCondition.SearchVariableId = searchVariable.Id;
				}

				OnPropertyChanged("SearchVariable");
				OnPropertyChanged("TextBoxVisibility");
				OnPropertyChanged("EditButtonVisibility");
			}
		}
		#endregion Public Members

		#region Private Members
		private SearchVariableViewModel CreateNewVariableOfType(SearchVariableViewModel userCreatable)
		{
			// Null means the creation window was closed without creating a variable.
			VariableViewModel newVariableViewModel = ((App)Application.Current).Variables.CreateNewUserVariableUsingWindow(userCreatable.VariableViewModel, null);
			if (newVariableViewModel == null)
			{
				return TextSearchVariableViewModel;
			}
			var searchVariableViewModel = new SearchVariableViewModel(newVariableViewModel, SearchVariableViewModelKind.SelectedOther);

			// Walks backwards so RemoveAt does not shift unvisited items; afterwards the new entry
			// is the only extra preselected one.
			for (int i = SearchVariables.Count - 1; i >= 0; i--)
			{
				if (SearchVariables[i].Kind == SearchVariableViewModelKind.SelectedOther)
				{
					SearchVariables.RemoveAt(i);
				}
			}
			SearchVariables.Add(searchVariableViewModel);

			// Registered in the shared list so other editors can offer the new variable.
			viewModelServices.RegisteredClassesAccessor.VariableViewModels.Add(newVariableViewModel);
			return searchVariableViewModel;
		}
		void EditSelectedVariable()
		{
			// Edits a clone and swaps it into the shared list at the original's index, or appends
			// it if the original is not registered.
			VariableViewModel changedVariableViewModel = ((App)Application.Current).Variables.EditVariableAsClone(SearchVariable.VariableViewModel, ((App)Application.Current).MainWindow);
			int existingVariableIndex = viewModelServices.RegisteredClassesAccessor.VariableViewModels.IndexOf(searchVariable.VariableViewModel);
			if (existingVariableIndex > -1)
			{
				viewModelServices.RegisteredClassesAccessor.VariableViewModels[existingVariableIndex] = changedVariableViewModel;
			}
			else
			{
				viewModelServices.RegisteredClassesAccessor.VariableViewModels.Add(changedVariableViewModel);
			}
			// Rebuilds the extra entry around the edited copy and selects it, so the condition
			// refers to the new id.
			InsertOtherVariable(changedVariableViewModel);
		}
		void SelectOtherVariable(SearchVariableViewModel existingSearchVariableVM)
		{
			// Shown non-modally, so the result is applied later by one of the two handlers below.
			var selectWindow = new SelectVariableWindow(viewModelServices.RegisteredClassesAccessor.VariableViewModels, SelectVariableFilter.TextSearchVariables);
			selectWindow.Owner = ((App)Application.Current).MainWindow;
			selectWindow.VariableSelected += delegate (object sender, VariableViewModel newVariableViewModel)
			{
				// The picked variable is resolved again from the registry by its id before being
				// inserted.
				InsertOtherVariable(newVariableViewModel.Id);
			};
			selectWindow.VariableNotSelected += delegate (object sender, EventArgs args)
			{
				// Cancelling reassigns the prior selection through the setter, so the condition is
				// rewritten with it.
				SearchVariable = existingSearchVariableVM;
			};
			selectWindow.Show();
		}
		void InsertOtherVariable(Guid variableId)
		{
			VariableViewModel variableViewModel = viewModelServices.RegisteredClassesAccessor.VariableViewModelByGuid(variableId);
			InsertOtherVariable(variableViewModel);
		}
		void InsertOtherVariable(VariableViewModel variableViewModel)
		{
			// Guarded so that removing the currently selected extra entry does not push a bound
			// selection change through the setter.
			creatingNewVariable = true;
			var searchVariableViewModel = new SearchVariableViewModel(variableViewModel, SearchVariableViewModelKind.SelectedOther);

			for (int i = SearchVariables.Count - 1; i >= 0; i--)
			{
				if (SearchVariables[i].Kind == SearchVariableViewModelKind.SelectedOther)
				{
					SearchVariables.RemoveAt(i);
				}
			}
			SearchVariables.Add(searchVariableViewModel);
			OnPropertyChanged("SearchVariables");
			// The guard is cleared before the assignment so the setter runs and writes the new id
			// to the condition.
			creatingNewVariable = false;
			SearchVariable = searchVariableViewModel;
		}
		#endregion Private Members
	}
}
