/*
 * Edits a note-creating action's tags and target notebook, and manages the authorization token and
 * notebook list behind them. The constructor reads the stored token. It fills the list from cached
 * notebook state, or starts a background fetch when the cache is empty. A fetch runs either on the
 * worker or after the authorization dialog closes with a token. The fetch replaces the list, saves
 * it to state, and selects the notebook matching the action's stored guid, falling back to the
 * default-flagged notebook or the first one. Only one authorization dialog instance exists at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FileJuggler.Controls;
using FileJugglerCore;
using FileJugglerCore.Actions;
using FileJugglerCore.Actions.Evernote;
using FileJugglerCore.State.LiteDb.Controller;
using FileJugglerCore.Variables;

namespace FileJuggler.ViewModels.Actions
{
	public class CreateEvernoteViewModel : ActionViewModel
	{
		#region Declarations
		readonly CreateEvernote createEvernote;
		/// <summary>
		/// Set while an authorization dialog exists and cleared in its Closing handler, so the next
		/// command call creates a new dialog.
		/// </summary>
		EvernoteAuthorization evernoteAuthorization;
		/// <summary>
		/// Starts from Controller.EvernoteAuthToken and is replaced after a successful
		/// authorization; UpdateNotebooks does nothing while it is empty.
		/// </summary>
		string authToken;
		List<NotebookIdentifier> notebookList = new List<NotebookIdentifier>();
		readonly LiteDbEvernoteState evernoteState;
		bool hasAuthToken;
		/// <summary>
		/// Runs UpdateNotebooks away from the UI thread; UpdateNotebooksThreaded checks IsBusy to
		/// avoid overlapping runs.
		/// </summary>
		readonly BackgroundWorker updateNotebooksWorker;
		NotebookIdentifier selectedNotebook;
		bool optionsExpanded;
		#endregion Declarations

		#region Constructor
		public CreateEvernoteViewModel(CreateEvernote createEvernote, ViewModelServices viewModelServices) : base(viewModelServices)
		{
			evernoteState = viewModelServices.EvernoteState;
			this.createEvernote = createEvernote;
			ShowAuthWindowCommand = new RelayCommand(ShowAuthWindow) { IsEnabled = true };
			UpdateNotebooksCommand = new RelayCommand(UpdateNotebooksThreaded) { IsEnabled = true };
			authToken = Controller.EvernoteAuthToken;
			HasAuthToken = !String.IsNullOrEmpty(authToken);

			updateNotebooksWorker = new BackgroundWorker();
			updateNotebooksWorker.DoWork += delegate (object sender, DoWorkEventArgs args)
			{
				UpdateNotebooks();
			};

			// With a cached list, the selection becomes the notebook whose guid matches the
			// action. If none matches, it stays null, and no fetch is started to correct it.
			if (evernoteState.NotebookCount > 0)
			{
				foreach (NotebookIdentifier notebookIdentifier in evernoteState.Notebooks)
				{
					notebookList.Add(notebookIdentifier);
					if (createEvernote.NotebookGuid == notebookIdentifier.Guid)
					{
						selectedNotebook = notebookIdentifier;
					}
				}
			}
			else
			{
				// Fetched only when nothing is cached; the fetch returns early when no token is
				// stored yet.
				UpdateNotebooksThreaded();
			}
		}
		#endregion Constructor

		#region Public members
		public bool HasAuthToken
		{
			get
			{
				return hasAuthToken;
			}
			private set
			{
				hasAuthToken = value;
				OnPropertyChanged("HasAuthToken");
			}
		}
		public string Tags
		{
			get
			{
				return createEvernote.Tags;
			}
			set
			{
				createEvernote.Tags = value;
				OnPropertyChanged("Tags");
			}
		}
		public IEnumerable<NotebookIdentifier> Notebooks
		{
			get
			{
				return notebookList;
			}
		}
		public NotebookIdentifier SelectedNotebook
		{
			get
			{
				return selectedNotebook;
			}
			set
			{
				selectedNotebook = value;
				// A null selection clears the action's notebook guid.
				createEvernote.NotebookGuid = value?.Guid;
				OnPropertyChanged("SelectedNotebook");
			}
		}
		/// <summary>
		/// Prefers the notebook flagged as default, then the first one, and returns null for an
		/// empty list. Example: [A, B(default)] gives B, and [A, B] gives A.
		/// </summary>
		NotebookIdentifier GetDefaultNotebook()
		{
			foreach (var notebook in notebookList)
			{
				if (notebook.Default)
				{
					return notebook;
				}
			}
			if (notebookList.Count > 0)
			{
				return notebookList[0];
			}
			return null;
		}
		public ICommand UpdateNotebooksCommand { get; private set; }
		void UpdateNotebooksThreaded()
		{
			// A call made while a run is in progress is dropped rather than queued.
			if (!updateNotebooksWorker.IsBusy)
			{
				updateNotebooksWorker.RunWorkerAsync();
			}
		}
		void UpdateNotebooks()
		{
			if (String.IsNullOrEmpty(authToken))
			{
				return;
			}
			EvernoteNotebookList notebookIdentifiers = new EvernoteNotebookList(authToken);
			if (notebookIdentifiers.Error)
			{
				// On error the message is shown, and the existing list and selection are left
				// unchanged.
				MessageBox.Show("Could not get list of notebooks from " + EvernoteConfiguration.EvernoteHost);
				return;
			}
			// Replaces the list object rather than updating it, which is why Notebooks is
			// announced below.
			notebookList = notebookIdentifiers.Notebooks.ToList();
			NotebookIdentifier selectedNotebook = null;

			foreach (var notebook in notebookList)
			{
				// If several notebooks share the guid, the last match wins.
				if (createEvernote.NotebookGuid != null && createEvernote.NotebookGuid == notebook.Guid)
				{
					selectedNotebook = notebook;
				}
			}
			// Saved so that later instances fill from the cache instead of fetching.
			evernoteState.SaveNotebooks(notebookList);
			if (selectedNotebook != null)
			{
				// Assigned through the property so that the action's stored guid is rewritten too.
				SelectedNotebook = selectedNotebook;
			}
			else
			{
				// If the action's notebook is not in the fetched list, the action is switched to
				// the default or first notebook, or cleared when the list is empty.
				SelectedNotebook = GetDefaultNotebook();
			}
			OnPropertyChanged("Notebooks");
			OnPropertyChanged("SelectedNotebook");
		}
		public ICommand ShowAuthWindowCommand { get; private set; }
		void ShowAuthWindow()
		{
			if (evernoteAuthorization == null)
			{
				evernoteAuthorization = new EvernoteAuthorization();
				evernoteAuthorization.Closing += delegate (object c, System.ComponentModel.CancelEventArgs e)
				{
					// Closing without a token leaves the stored token, flag and list unchanged.
					if (!String.IsNullOrEmpty(evernoteAuthorization.AuthToken))
					{
						evernoteState.SaveAuthToken(evernoteAuthorization.AuthToken);
						authToken = evernoteAuthorization.AuthToken;
						HasAuthToken = true;
						// Unlike the constructor path, this fetch runs synchronously on the thread
						// that closes the dialog.
						UpdateNotebooks();
					}
					evernoteAuthorization = null;
				};
			}
			// Modal, so the Closing handler has run by the time this returns.
			evernoteAuthorization.ShowDialog();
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
		#endregion Public members
	}
}
