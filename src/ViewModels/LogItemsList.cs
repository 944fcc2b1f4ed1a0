/*
 * Presents a log search as a virtual, read-only list. On construction a background worker runs the
 * query, records the hit count, reads the first page and then raises a Reset so bound views read
 * the count again. The indexer serves rows from cached pages of a thousand documents. For an
 * uncached page it returns a placeholder, records it in the pending map and starts a second
 * worker; that worker reads the needed pages, fills every placeholder, evicts stale pages and
 * raises another Reset. The view times and current page that the indexer records drive that
 * eviction.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using FileJugglerCore;
using FileJugglerCore.Log;
using LiteDB;

namespace FileJuggler.ViewModels
{
    /// <summary>
    /// Class LogItemsList.
    /// </summary>
    /// <seealso cref="FileJuggler.ViewModels.BaseViewModel" />
    /// <seealso cref="System.Collections.IList" />
    /// <seealso cref="System.Collections.IEnumerable" />
    /// <seealso cref="System.Collections.Specialized.INotifyCollectionChanged" />
    public class LogItemsList : BaseViewModel, IList, INotifyCollectionChanged
	{
		/// <summary>
		/// The query is built with resultsLimit + 1, and the indexer turns the row at index
		/// resultsLimit into a "Limited to" message instead of a database row.
		/// </summary>
		private const int resultsLimit = 10000;
		/// <summary>
		/// Index i lives on page i / pageSize at offset i % pageSize; for example, index 2345 is
		/// page 2, offset 345.
		/// </summary>
		private const int pageSize = 1000;
		/// <summary>
		/// Placeholders handed out for uncached indexes, keyed by list index; the read worker fills
		/// them. An index asked for again while its page is uncached gets a new placeholder in place
		/// of the old one, and each read pass refills every placeholder handed out so far.
		/// </summary>
		private readonly ConcurrentDictionary<int, DatabaseLogItemViewModel> pendingItems = new ConcurrentDictionary<int, DatabaseLogItemViewModel>();
		// Shared by the indexer (UI thread) and the workers, so both are concurrent dictionaries.
		private IDictionary<int, List<BsonDocument>> readPages;
		/// <summary>
		/// The last time each page was requested through the indexer; CleanOldPages uses it to drop
		/// pages that have been idle for over a minute.
		/// </summary>
		private IDictionary<int, DateTime> pageViewTimes;
		private Dictionary<Guid, string> RuleDescriptions { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="LogItemsList"/> class.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <param name="ruleDescriptions">The rule descriptions.</param>
		public LogItemsList(LiteDbLogQueryFilter filter, Dictionary<Guid, string> ruleDescriptions)
		{
			this.RuleDescriptions = ruleDescriptions;
			this.readPages = new ConcurrentDictionary<int, List<BsonDocument>>();
			this.pageViewTimes = new ConcurrentDictionary<int, DateTime>();
			this.filter = filter;
			this.searchWorker = new BackgroundWorker();
			this.searchWorker.DoWork += SearchWorkerDoWork;
			this.searchWorker.RunWorkerCompleted += SearchWorkerRunWorkerCompleted;
			// The search starts at once. Count stays 0 until the worker sets it, and the
			// completion handler announces it.
			this.searchWorker.RunWorkerAsync();
			// Page reads are started only from the indexer, never here.
			this.readPagesWorker = new BackgroundWorker();
			this.readPagesWorker.DoWork += ReadPageWorkerDoWork;
			this.readPagesWorker.RunWorkerCompleted += ReadPageWorkerRunWorkerCompleted;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LogItemsList"/> class.
		/// </summary>
		/// <param name="ruleDescriptions">The rule descriptions.</param>
		public LogItemsList(Dictionary<Guid, string> ruleDescriptions)
		{
			// An empty list with no query and no workers: Count is 0, so bound views show no rows.
			this.RuleDescriptions = ruleDescriptions;
			this.readPages = new Dictionary<int, List<BsonDocument>>();
			this.Count = 0;
			this.logQuery = null;
		}

		private void SearchWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			// Set on the worker thread and cleared by the completion handler after the Reset.
			this.Loading = true;
			this.logQuery = new LiteDbLogQuery(
				this.filter, resultsLimit + 1, this.RuleDescriptions);
			this.Count = this.logQuery.Count;
			// Page 0 is read ahead of time so the first rows shown after the Reset come from the
			// cache rather than placeholders.
			this.ReadPage(0);
		}

		private void SearchWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Count is announced in the completion handler, which BackgroundWorker runs on the
			// thread that started it, only after the query has finished. A failed query is
			// shown, not passed over as an empty result.
			if (e.Error != null)
			{
				MessageBox.Show("Could not search the log \r\n\r\n" + e.Error.Message, "Log", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			this.OnPropertyChanged("Count");
			this.CollectionChanged?.Invoke(this,
				new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			this.Loading = false;
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		/// <value>The element at the specified index.</value>
		public object this[int index]
		{
			get
			{
				// Item that reports the results limit.
				if (index == resultsLimit)
				{
					// A synthetic row that counts as loaded; it is built fresh on every request
					// and never cached.
					DatabaseLogItemViewModel item =
						new DatabaseLogItemViewModel(this.RuleDescriptions);
					item.SetMessage(string.Format(
						"Limited to {0} results", resultsLimit.ToString("N0")));
					return item;
				}

				int pageIndex = index / pageSize;
				int relativeIndex = index % pageSize;
				// The last page touched; CleanOldPages keeps the pages within five of it.
				this.currentPage = pageIndex;

				if (!this.pageViewTimes.ContainsKey(pageIndex))
				{
					this.pageViewTimes.Add(pageIndex, DateTime.Now);
				}
				else
				{
					this.pageViewTimes[pageIndex] = DateTime.Now;
				}

				// Not in cache.
				if (!this.readPages.TryGetValue(pageIndex, out List<BsonDocument> page))
				{
					// This placeholder shows "Loading..." until the read worker calls SetDocument
					// on this same instance.
					DatabaseLogItemViewModel item =
							new DatabaseLogItemViewModel(this.RuleDescriptions);
					this.pendingItems[index] = item;

					// Only one read runs at a time. Placeholders added while it is busy are picked
					// up by its loop, which keeps checking until no placeholder lacks a document.
					if (!this.readPagesWorker.IsBusy)
					{
						this.Loading = true;
						this.readPagesWorker.RunWorkerAsync();
					}

					return item;
				}

				// Cached.
				return new DatabaseLogItemViewModel(
                    page[relativeIndex],
                    this.RuleDescriptions);
			}
			set
			{
				// Rows come only from the query; writing through the indexer always throws.
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Each pass reads any page that is not yet cached and fills each pending placeholder from
		/// it. The loop repeats while any placeholder is still empty, so placeholders added during
		/// a pass are handled by the next pass.
		/// </summary>
		private void ReadPageWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			// Make sure each item has been read.
			while (this.pendingItems.Values.Any(vm => !vm.HasDocument))
			{
				foreach (int index in this.pendingItems.Keys)
				{
					int pageIndex = index / pageSize;
					int relativeIndex = index % pageSize;

					if (!this.readPages.ContainsKey(pageIndex))
					{
						this.ReadPage(pageIndex);
					}

					this.pendingItems[index].SetDocument(this.readPages[pageIndex][relativeIndex]);
				}
			}

			// Eviction runs after filling, so every placeholder has already taken its document
			// from the pages it needed.
			this.CleanOldPages();
		}

		private void ReadPageWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.Loading = false;
			// A failed read is shown, and raises no Reset, since its rows were not read.
			if (e.Error != null)
			{
				MessageBox.Show("Could not read the log \r\n\r\n" + e.Error.Message, "Log", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			// The Reset makes bound views request their rows again, and these are now served from
			// the cache.
			this.CollectionChanged?.Invoke(this,
				new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Drops a page only when it was last viewed more than a minute ago and lies more than five
		/// pages from currentPage; page 0 is always kept. Example: with currentPage 10, page 3
		/// viewed two minutes ago (distance 7) is removed, while page 6 (distance 4) stays.
		/// </summary>
		private void CleanOldPages()
		{
			// ToList copies the keys so that entries can be removed during the loop.
			foreach (int pageIndex in this.pageViewTimes.Keys.ToList())
			{
				int distance = Math.Abs(pageIndex - this.currentPage);
				if (pageIndex > 0)
				{
					if (DateTime.Now > this.pageViewTimes[pageIndex].AddMinutes(1)
						&& distance > 5)
					{
						this.readPages.Remove(pageIndex);
						this.pageViewTimes.Remove(pageIndex);
					}
				}
			}
		}

		private bool loading;

		/// <summary>
		/// Gets a value indicating whether this <see cref="LogItemsList"/> is loading.
		/// </summary>
		/// <value><c>true</c> if loading; otherwise, <c>false</c>.</value>
		public bool Loading
		{
			get
			{
				return this.loading;
			}
			private set
			{
				this.loading = value;
				this.OnPropertyChanged("Loading");
			}
		}

		/// <summary>
		/// Occurs when [collection changed].
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>The count.</value>
		public int Count { get; private set; }

		private readonly BackgroundWorker searchWorker;
		private readonly BackgroundWorker readPagesWorker;
		private FileJugglerCore.Log.LiteDbLogQueryFilter filter;
		private int currentPage = 0;
		private FileJugglerCore.Log.LiteDbLogQuery logQuery;

		private void ReadPage(int pageIndex)
		{
			// Reads pageSize documents starting at pageIndex * pageSize; for example, page 3 reads
			// from offset 3000.
			List<BsonDocument> results = this.logQuery.GetResults(pageIndex * pageSize, pageSize);

			// Prevent adding page if already added.
			if (!this.readPages.ContainsKey(pageIndex))
			{
				this.readPages.Add(pageIndex, results);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="T:System.Collections.IList" /> is read-only.
		/// </summary>
		/// <returns>true if the <see cref="T:System.Collections.IList" /> is read-only; otherwise, false.</returns>
		public bool IsReadOnly => throw new NotSupportedException();

		/// <summary>
		/// Gets a value indicating whether the <see cref="T:System.Collections.IList" /> has a fixed size.
		/// </summary>
		/// <returns>true if the <see cref="T:System.Collections.IList" /> has a fixed size; otherwise, false.</returns>
		public bool IsFixedSize => throw new NotSupportedException();

		/// <summary>
		/// Gets an object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection" />.
		/// </summary>
		/// <returns>An object that can be used to synchronize access to the <see cref="T:System.Collections.ICollection" />.</returns>
		public object SyncRoot => throw new NotSupportedException();

		/// <summary>
		/// Gets a value indicating whether access to the <see cref="T:System.Collections.ICollection" /> is synchronized (thread safe).
		/// </summary>
		/// <returns>true if access to the <see cref="T:System.Collections.ICollection" /> is synchronized (thread safe); otherwise, false.</returns>
		public bool IsSynchronized => throw new NotSupportedException();

		/// <summary>
		/// The list is read-only, so every mutating member throws.
		/// </summary>
		public int Add(object value)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(object value)
		{
			// Rows are reached only through the indexer, so Contains, IndexOf and enumeration
			// report nothing.
			return false;
		}

		public void CopyTo(Array array, int index)
		{
			throw new NotSupportedException();
		}

		public IEnumerator GetEnumerator()
		{
			yield break;
		}

		public int IndexOf(object value)
		{
			return -1;
		}

		public void Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		public void Remove(object value)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}
	}
}
