/*
 * Binds the command text of a run-command action, writing each change through to the action and
 * raising a notification.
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
	public class RunCommandViewModel : ActionViewModel
	{
		readonly RunCommand runCommand;

		#region Constructor
		public RunCommandViewModel(RunCommand runCommand, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			this.runCommand = runCommand;
		}
		#endregion Constructor

		#region Public members
		public string Command
		{
			get
			{
				return runCommand.Command;
			}
			set
			{
				// The text is stored unchanged, with no trimming or validation.
				runCommand.Command = value;
				OnPropertyChanged("Command");
			}
		}
		#endregion Public members
	}
}
