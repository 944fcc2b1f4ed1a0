/*
 * Lets a sort-into-folders action's sort type be chosen from a combo box, alongside its target
 * directory. A fixed list of three items pairs each sort type with a display label. The
 * constructor selects the item matching the action's current sort type. Choosing an item writes
 * its sort type back to the action.
 */
using System.ComponentModel;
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
	/// <summary>
	/// Pairs a sort type with the label shown in the combo box.
	/// </summary>
	public class SortTypeComboboxItem
	{
		public SortType SortType { get; set; }
		public string Name { get; set; }
	}
}

namespace FileJuggler.ViewModels.Actions
{
	public class SortInFoldersViewModel : ActionViewModel
	{
		#region Declarations
		readonly SortInFolders sortInFolders;
		SortTypeComboboxItem sortTypeItem;
		readonly BindingList<SortTypeComboboxItem> sortTypeItems = new BindingList<SortTypeComboboxItem>();
		#endregion Declarations

		#region Constructor
		public SortInFoldersViewModel(SortInFolders action, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			sortInFolders = action;
			// Insertion order sets the display order: Month, Day, then File type.
			sortTypeItems.Add(new SortTypeComboboxItem() { SortType = SortType.Month, Name = "Month" });
			sortTypeItems.Add(new SortTypeComboboxItem() { SortType = SortType.Day, Name = "Day" });
			sortTypeItems.Add(new SortTypeComboboxItem() { SortType = SortType.Filetype, Name = "File type" });
			// If the action's sort type matches none of the three items, no item is selected and
			// the getter returns null.
			foreach (SortTypeComboboxItem item in sortTypeItems)
			{
				if (item.SortType == sortInFolders.SortType)
				{
					sortTypeItem = item;
				}
			}
		}
		#endregion Constructor

		#region Public members
		public BindingList<SortTypeComboboxItem> SortTypeComboboxItems
		{
			get
			{
				return sortTypeItems;
			}
		}

		public SortTypeComboboxItem SortTypeComboboxItem
		{
			get
			{
				return sortTypeItem;
			}
			set
			{
				sortTypeItem = value;
				// Writing the enum back keeps the action in step with the combo box choice.
				sortInFolders.SortType = value.SortType;
				OnPropertyChanged("SortTypeComboboxItem");
			}
		}

		public string TargetDirectory
		{
			get
			{
				return sortInFolders.TargetDirectory;
			}
			set
			{
				sortInFolders.TargetDirectory = value;
				OnPropertyChanged("TargetDirectory");
			}
		}
		#endregion Public members
	}
}
