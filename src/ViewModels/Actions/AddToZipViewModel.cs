/*
 * Exposes the settings of an add-to-zip action for binding. Each setter writes straight through to
 * the wrapped action and raises a change notification. OptionsExpanded is view-only state that is
 * kept here and never stored in the action.
 */
using System;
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
	public class AddToZipViewModel : ActionViewModel
	{
		readonly AddToZip addToZip;
		bool optionsExpanded;

		#region Constructor
		public AddToZipViewModel(AddToZip action, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			addToZip = action;
		}
		#endregion Constructor

		#region Public members
		public string TargetZipFile
		{
			get
			{
				return addToZip.TargetZipFile;
			}
			set
			{
				addToZip.TargetZipFile = value;
				// The name is compared in lower case, so "Backup" becomes "Backup.zip" while
				// "a.ZIP" is left as it is.
				if (!addToZip.TargetZipFile.ToLower().EndsWith(".zip"))
				{
					addToZip.TargetZipFile = addToZip.TargetZipFile + ".zip";
				}
				OnPropertyChanged("TargetZipFile");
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
				// Expansion state affects only the view, and it is raised with false, unlike the
				// settings setters.
				OnPropertyChanged("OptionsExpanded", false);
			}
		}
		public bool MaintainSubfolderStructure
		{
			get
			{
				return addToZip.MaintainSubfolderStructure;
			}
			set
			{
				addToZip.MaintainSubfolderStructure = value;
				OnPropertyChanged("MaintainSubfolderStructure");
			}
		}
		public TargetFileExistsHandling TargetFileExists
		{
			get
			{
				return addToZip.TargetFileExists;
			}
			set
			{
				addToZip.TargetFileExists = value;
				OnPropertyChanged("TargetFileExists");
			}
		}
		#endregion Public members
	}
}
