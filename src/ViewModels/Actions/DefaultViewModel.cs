/*
 * Editor view model for actions with no editable settings. It ignores the action it receives and
 * only passes the services on to the base class.
 */
using FileJuggler.RegisteredClasses;
using FileJuggler.ViewModels.Conditions;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels.Actions
{
	public class DefaultViewModel : ActionViewModel
	{
		public DefaultViewModel(Action action, ViewModelServices viewModelServices) : base(viewModelServices)
		{
		}
	}
}
