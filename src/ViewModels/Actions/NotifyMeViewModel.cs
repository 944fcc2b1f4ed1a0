/*
 * Binds the message text of a notify-me action, writing each change through to the action and
 * raising a notification.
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
	public class NotifyMeViewModel : ActionViewModel
	{
		readonly NotifyMe notifyMe;

		#region Constructor
		public NotifyMeViewModel(NotifyMe notifyMe, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			this.notifyMe = notifyMe;
		}
		#endregion Constructor

		#region Public members
		public string Message
		{
			get
			{
				return notifyMe.Message;
			}
			set
			{
				notifyMe.Message = value;
				// Raised with an explicit true, in contrast to the false used by the view-only
				// expansion properties in the sibling view models.
				OnPropertyChanged("Message", true);
			}
		}
		#endregion Public members
	}
}
