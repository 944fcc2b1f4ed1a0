/*
 * Drives the log search screen. Each search builds a filter from the sort order and the search
 * text, then replaces LogItems with a new list that starts loading at once. Loading and Count read
 * through to the current list, and the list's property and Reset notifications are forwarded so
 * the view rebinds. Searches also run when the text is cleared, when a rule or group is to be
 * shown in the log, and when the configuration is saved; in the last case the rule descriptions
 * are reloaded first.
 */
using FileJugglerCore;
using FileJugglerCore.Log;
using FileJugglerCore.State.LiteDb.RuleDescriptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace FileJuggler.ViewModels
{
    /// <summary>
    /// Class LogViewModel.
    /// </summary>
    public class LogViewModel : BaseViewModel
	{
		/// <summary>
		/// Field exposes this as an int by position: 0 is File, 1 is Rule and 2 is Everything.
		/// </summary>
		private enum SearchField
		{
			File,
			Rule,
			Everything,
		}

		private readonly ViewModelServices viewModelServices;
		private readonly IRuleDescriptionsEnumerator ruleDescriptionEnumerable;
		private SearchField searchField = SearchField.File;

		/// <summary>
		/// Gets or sets a value indicating whether [order descending].
		/// </summary>
		/// <value><c>true</c> if [order descending]; otherwise, <c>false</c>.</value>
		public bool OrderDescending { get; set; }

		private Dictionary<Guid, string> RuleDescriptions { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="LogViewModel"/> class.
		/// </summary>
		/// <param name="ruleDescriptionEnumerable">The rule description enumerable.</param>
		/// <param name="viewModelServices">The view model services.</param>
		/// <param name="logger">The controller's logger.</param>
		public LogViewModel(IRuleDescriptionsEnumerator ruleDescriptionEnumerable,
			ViewModelServices viewModelServices, IFileJugglerLogger logger)
		{
			this.viewModelServices = viewModelServices;
			this.ruleDescriptionEnumerable = ruleDescriptionEnumerable;

			this.OrderDescending = true;
			// Loaded here and again after each configuration save; each new list gets the map that
			// is current when the search runs.
			this.RuleDescriptions = ruleDescriptionEnumerable.GetRuleDescriptions();

			this.SearchCommand = new RelayCommand(this.Search) { IsEnabled = true };
			this.ClearCommand = new RelayCommand(this.Clear) { IsEnabled = true };

			this.viewModelServices.MessageDispatcher.ShowRuleItemInLogRequested += 
				this.MessageDispatcher_ShowRuleInLogRequest;

			this.viewModelServices.MessageDispatcher.ConfigurationSaved +=
				this.MessageDispatcher_ConfigurationSaved;
		}

		private void MessageDispatcher_ConfigurationSaved(object sender, EventArgs e)
		{
			this.RuleDescriptions = this.ruleDescriptionEnumerable.GetRuleDescriptions();
			this.Search();
		}

		/// <summary>
		/// Builds the search text from descriptions: a rule's own description, or for a group the
		/// descriptions of its rules joined by " OR ", for example "Images OR Docs".
		/// </summary>
		private void MessageDispatcher_ShowRuleInLogRequest(object sender, RuleItem ruleItem)
		{
			string query = "";

			if (ruleItem is Rule rule)
			{
				query = rule.Description;
			}

			if (ruleItem is RuleGroup group)
			{
				foreach (Rule childRule in RuleIterator.GetRules(group.Rules, false))
				{
					// The separator goes only between descriptions, so a group with no rules gives
					// an empty query, and an empty query puts no text into the filter.
					if (query.Length > 0) query += " OR ";
					query += childRule.Description;
				}
			}

			this.SearchQuery = query;
			// SearchQuery has a plain setter, so changes made in code are announced by hand.
			this.OnPropertyChanged("SearchQuery");

			this.Search();
		}

		/// <summary>
		/// Gets the search command.
		/// </summary>
		/// <value>The search command.</value>
		public RelayCommand SearchCommand { get; }
		/// <summary>
		/// Gets the clear command.
		/// </summary>
		/// <value>The clear command.</value>
		public RelayCommand ClearCommand { get; }

		/// <summary>
		/// Occurs when [search results changed].
		/// </summary>
		public event EventHandler SearchResultsChanged;

		/// <summary>
		/// Gets or sets the search query.
		/// </summary>
		/// <value>The search query.</value>
		public string SearchQuery { get; set; }
		/// <summary>
		/// Gets the log items.
		/// </summary>
		/// <value>The log items.</value>
		public LogItemsList LogItems { get; private set; }
		
		/// <summary>
		/// Gets or sets the field.
		/// </summary>
		/// <value>The field.</value>
		public int Field
		{
			get
			{
				return (int)this.searchField;
			}
			set
			{
				this.searchField = (SearchField)value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="LogViewModel"/> is loading.
		/// </summary>
		/// <value><c>true</c> if loading; otherwise, <c>false</c>.</value>
		public bool Loading
		{
			get
			{
				// Before the first search LogItems is null, so Loading reads false and Count reads
				// 0.
				return this.LogItems?.Loading ?? false;
			}
		}

		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>The count.</value>
		public int Count
		{
			get
			{
				return this.LogItems?.Count ?? 0;
			}
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			this.SearchQuery = "";
			this.OnPropertyChanged("SearchQuery");
			this.Search();
		}

		/// <summary>
		/// Searches this instance.
		/// </summary>
		public void Search()
		{
			// Only the sort order and, when it is non-empty, the search text go into the filter.
			LiteDbLogQueryFilter filter = new LiteDbLogQueryFilter()
			{
				OrderDescending = this.OrderDescending
			};

			if (!string.IsNullOrEmpty(this.SearchQuery))
			{
				filter.Message = this.SearchQuery;
			}

			// Each search gets a fresh list whose own worker starts the query at once. LogItems is
			// announced later, when that list raises its Reset.
			this.LogItems = new LogItemsList(filter, this.RuleDescriptions);
			this.LogItems.CollectionChanged += this.LogItemsCollectionChanged;
			this.LogItems.PropertyChanged += this.LogItemsPropertyChanged;
		}

		private void LogItemsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Re-raises Loading and Count under this view model's names, since its properties read
			// through to the list.
			if (e.PropertyName == "Loading")
			{
				this.OnPropertyChanged("Loading");
			}
			if (e.PropertyName == "Count")
			{
				this.OnPropertyChanged("Count");
			}
		}

		private void LogItemsCollectionChanged(object sender,
			System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// A Reset, raised after the search and after each page read, rebinds LogItems; every
			// collection change also raises SearchResultsChanged.
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
			{
				this.OnPropertyChanged("LogItems");
			}
			this.SearchResultsChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
