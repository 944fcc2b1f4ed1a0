/*
 * Exposes the settings of a move-file action for binding. Each setter writes through to the
 * wrapped action and raises a notification. OptionsExpanded is view-only state, and it starts open
 * when conflict handling is anything other than Overwrite.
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
	public class MoveFileViewModel : ActionViewModel
	{
		readonly MoveFile moveFile;
		bool optionsExpanded;

		#region Constructor
		public MoveFileViewModel(MoveFile action, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			moveFile = action;
			// Reads through the property, so moveFile must already be assigned. Any non-Overwrite
			// choice opens the panel so the setting is visible.
			optionsExpanded = TargetFileExists != TargetFileExistsHandling.Overwrite;
		}
		#endregion Constructor

		#region Public members
		public TargetFileExistsHandling TargetFileExists
		{
			get
			{
				return moveFile.TargetFileExists;
			}
			set
			{
				// Stored on the action, so it takes effect wherever the action is used, not only
				// in this view.
				moveFile.TargetFileExists = value;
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
		public string TargetDirectory
		{
			get
			{
				return moveFile.TargetDirectory;
			}
			set
			{
				moveFile.TargetDirectory = value;
				OnPropertyChanged("TargetDirectory");
			}
		}
		public bool RemoveEmptyFolder
		{
			get
			{
				return moveFile.RemoveEmptyFolder;
			}
			set
			{
				moveFile.RemoveEmptyFolder = value;
				OnPropertyChanged("RemoveEmptyFolder");
			}
		}
		public bool MaintainSubfolderStructure
		{
			get
			{
				return moveFile.MaintainSubfolderStructure;
			}
			set
			{
				moveFile.MaintainSubfolderStructure = value;
				OnPropertyChanged("MaintainSubfolderStructure");
			}
		}
		#endregion Public members
	}
}
