/*
 * Stores the extract action it is given but exposes no settings of its own. Binding therefore has
 * nothing to edit beyond what the base class offers.
 */
using System.Windows;
using System.Windows.Controls;
using FileJuggler.Controls;
using FileJuggler.RegisteredClasses;
using FileJuggler.ViewModels.Conditions;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels.Actions
{
	public class ExtractViewModel : ActionViewModel
	{
		Extract extract;

		#region Constructor
		public ExtractViewModel(Extract extract, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			this.extract = extract;
		}
		#endregion Constructor
	}
}
