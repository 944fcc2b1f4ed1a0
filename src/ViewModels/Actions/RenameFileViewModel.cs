/*
 * Exposes the target name and conflict handling of a rename action for binding, with each setter
 * writing through to the action. The options panel state is held only here.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Shell;
using FileJuggler.Controls;
using FileJuggler.RegisteredClasses;
using FileJuggler.ViewModels.Conditions;
using FileJuggler.ViewModels.Variables;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels.Actions
{
	public class RenameFileViewModel : ActionViewModel
	{
		readonly RenameFile renameFile;
		bool optionsExpanded;

		#region Constructor
		public RenameFileViewModel(RenameFile renameFile, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			// Unlike the copy and move editors, the options panel starts collapsed whatever the
			// conflict handling is.
			this.renameFile = renameFile;
		}
		#endregion Constructor

		#region Public members
		public TargetFileExistsHandling TargetFileExists
		{
			get
			{
				return renameFile.TargetFileExists;
			}
			set
			{
				renameFile.TargetFileExists = value;
				OnPropertyChanged("TargetFileExists");
			}
		}
		public bool OptionsExpanded
		{
			get
			{
				return optionsExpanded;
			}
			set
			{
				optionsExpanded = value;
				OnPropertyChanged("OptionsExpanded", false);
			}
		}
		public string To
		{
			get
			{
				return renameFile.To;
			}
			set
			{
				// Stored exactly as typed, with no trimming or validation.
				renameFile.To = value;
				OnPropertyChanged("To");
			}
		}
		#endregion Public members
	}
}
