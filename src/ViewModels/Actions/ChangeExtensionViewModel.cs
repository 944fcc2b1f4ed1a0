/*
 * Binds the extension setting of a change-extension action and normalizes the text before storing
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Shell;
using FileJuggler.Controls;
using FileJuggler.RegisteredClasses;
using FileJuggler.ViewModels.Conditions;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;

namespace FileJuggler.ViewModels.Actions
{
	public class ChangeExtensionViewModel : ActionViewModel
	{
		readonly ChangeExtension changeExtension;

		#region Constructor
		public ChangeExtensionViewModel(ChangeExtension changeExtension, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			this.changeExtension = changeExtension;
		}
		#endregion Constructor

		#region Public members
		public string Extension
		{
			get
			{
				return changeExtension.Extension;
			}
			set
			{
				// Removes surrounding whitespace and then every leading dot. For example, " .txt "
				// is stored as "txt" and "..tar.gz" as "tar.gz".
				changeExtension.Extension = value.Trim().TrimStart('.');
				OnPropertyChanged("Extension");
			}
		}
		#endregion Public members
	}
}
