/*
 * Wraps a VariableViewModel as a condition entry, taking its condition type, name, group and
 * order, then re-sorting and renaming it by the variable's kind.
 */
using System.Linq;

using FileJuggler.ViewModels.Variables;

using FileJugglerCore.Variables;


namespace FileJuggler.ViewModels
{
	public class RegisteredVariableConditionViewModel : RegisteredClassViewModel
	{	
		public RegisteredVariableConditionViewModel(VariableViewModel variableViewModel)
			: base(variableViewModel.ConditionType, variableViewModel.Name, variableViewModel.GroupOrder, variableViewModel.Group, variableViewModel.Order)
		{
			this.VariableViewModel = variableViewModel;
			// Non-primary variables move into the "Other variable" group with Order int.MaxValue -
			// 1, one place before the OtherVariableConditionViewModel entry, whose Order is
			// int.MaxValue.
			if (this.Primary == false)
			{
				this.Group = "Other variable";
				this.GroupOrder = int.MaxValue;
				this.Order = int.MaxValue - 1;
			}

			// Predefined variables show their Title instead of their Name.
			if (variableViewModel.Type == VariableType.Predefined)
			{
				this.Name = this.VariableViewModel.Title;
			}
		}

		public VariableViewModel VariableViewModel { get; private set; }

		public bool Primary
		{
			get
			{
				return this.VariableViewModel.Primary;
			}
		}
	}
}
