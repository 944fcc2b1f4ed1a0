/*
 * Exposes a core RuleStatus to bindings and forwards each of its property change notifications
 * through the dispatcher captured at construction.
 */
using System.ComponentModel;
using System.Windows.Threading;

using FileJugglerCore;


namespace FileJuggler.ViewModels
{
	public class RuleStatusViewModel : BaseViewModel
	{
		Dispatcher uiDispatcher;

		FileJugglerCore.RuleStatus ruleStatus;

		/// <summary>
		/// Initialises a new instance of RuleStatusViewModel.
		/// </summary>
		/// <param name="ruleStatus">The RuleStatus that this object is the ViewModel for.</param>
		public RuleStatusViewModel(FileJugglerCore.RuleStatus ruleStatus)
		{
			this.ruleStatus = ruleStatus;
			// Captures the current thread's dispatcher, so the constructor must run on the UI
			// thread.
			this.uiDispatcher = Dispatcher.CurrentDispatcher;

			this.ruleStatus.PropertyChanged += RuleStatusPropertyChanged;
		}

		void RuleStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// BeginInvoke queues the notification on the UI thread, so RuleStatus may raise
			// changes from other threads. The name is forwarded unchanged, so each wrapper
			// property must keep the same name as the RuleStatus property it reads.
			uiDispatcher.BeginInvoke(new System.Action<string>(this.OnPropertyChanged), e.PropertyName);
		}

		public RuleActivityStatus ActivityStatus
		{
			get
			{
				return this.ruleStatus.ActivityStatus;
			}
		}

		public string ActivityStatusMessage
		{
			get
			{
				return this.ruleStatus.ActivityStatusMessage;
			}
		}

		public string ActionStatusMessage
		{
			get
			{
				return this.ruleStatus.ActionStatusMessage;
			}
		}

		public int FilesProcessed
		{
			get
			{
				return this.ruleStatus.FilesProcessed;
			}
		}
	}
}
