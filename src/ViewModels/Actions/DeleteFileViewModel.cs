/*
 * Binds the single option of a delete-file action, which removes the empty folder, writing each
 * change through to the action and raising a notification.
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
	public class DeleteFileViewModel : ActionViewModel
	{
		readonly DeleteFile deleteFile;

		#region Constructor
		public DeleteFileViewModel(DeleteFile deleteFile, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			this.deleteFile = deleteFile;
		}
		#endregion Constructor

		#region Public members
		public bool RemoveEmptyFolder
		{
			get
			{
				return deleteFile.RemoveEmptyFolder;
			}
			set
			{
				// Stored on the action itself, so the change is kept with the action rather than
				// in this view model.
				deleteFile.RemoveEmptyFolder = value;
				OnPropertyChanged("RemoveEmptyFolder");
			}
		}
		#endregion Public members
	}
}
