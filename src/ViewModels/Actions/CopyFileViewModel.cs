/*
 * Exposes the settings of a copy-file action for binding, with each setter writing through to the
 * action and raising a notification. The follow setting is shown as a two-value FollowMode,
 * although the action stores it as a boolean. Whether the options panel starts expanded depends on
 * the action's conflict handling.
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
	public class CopyFileViewModel : ActionViewModel
	{
		readonly CopyFile copyFile;
		bool optionsExpanded;

		#region Constructor
		public CopyFileViewModel(CopyFile copyFile, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			this.copyFile = copyFile;
			// Must come after copyFile is assigned, because the getter reads from it. The panel
			// starts open whenever conflict handling is not Overwrite, so a non-default choice is
			// visible.
			optionsExpanded = TargetFileExists != TargetFileExistsHandling.Overwrite;
		}
		#endregion Constructor

		#region Public members
		public TargetFileExistsHandling TargetFileExists
		{
			get
			{
				return copyFile.TargetFileExists;
			}
			set
			{
				copyFile.TargetFileExists = value;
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
		public bool MaintainSubfolderStructure
		{
			get
			{
				return copyFile.MaintainSubfolderStructure;
			}
			set
			{
				copyFile.MaintainSubfolderStructure = value;
				OnPropertyChanged("MaintainSubfolderStructure");
			}
		}
		public FollowMode FollowFile
		{
			get
			{
				// The true flag maps to TargetFile and false maps to SourceFile.
				if (copyFile.FollowTargetFile)
				{
					return FollowMode.TargetFile;
				}
				else
				{
					return FollowMode.SourceFile;
				}
			}
			set
			{
				// Any value other than TargetFile stores false.
				copyFile.FollowTargetFile = (value == FollowMode.TargetFile);
				OnPropertyChanged("FollowFile");
			}
		}
		public string TargetDirectory
		{
			get
			{
				return copyFile.TargetDirectory;
			}
			set
			{
				copyFile.TargetDirectory = value;
				OnPropertyChanged("TargetDirectory");
			}
		}
		#endregion Public members
	}
}
