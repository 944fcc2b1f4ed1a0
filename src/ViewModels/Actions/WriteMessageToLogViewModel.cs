/*
 * Binds the message text of a write-to-log action, writing each change through to the action and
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
	public class WriteMessageToLogViewModel : ActionViewModel
	{
		readonly WriteMessageToLog writeMessageToLog;

		#region Constructor
		public WriteMessageToLogViewModel(WriteMessageToLog action, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			writeMessageToLog = action;
		}
		#endregion Constructor

		#region Public members
		public string Message
		{
			get
			{
				return writeMessageToLog.Message;
			}
			set
			{
				// Stored unchanged on the action, so whatever is typed here is what the action
				// holds.
				writeMessageToLog.Message = value;
				OnPropertyChanged("Message");
			}
		}
		#endregion Public members
	}
}
