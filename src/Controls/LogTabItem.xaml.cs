/*
 * A tab showing log search results from a LogViewModel taken from its DataContext. After each
 * results change, auto-width columns are resized to fit. A sort-direction adorner on the time
 * column header mirrors OrderDescending. Clicking that header flips the order, reruns the search
 * and redraws the adorner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FileJuggler.ViewModels;

namespace FileJuggler.Controls
{
    public partial class LogTabItem : TabItem
    {
        private LogViewModel LogViewModel { get; set; }
        private ListViewSortAdorner SortAdorner { get; set; }

        public LogTabItem()
        {
            InitializeComponent();
            DataContextChanged += LogTabItem_DataContextChanged;
        }

        void LogTabItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The DataContext must be a LogViewModel; the cast throws for anything else.
            LogViewModel = (LogViewModel)DataContext;
            LogViewModel.SearchResultsChanged += AdjustColumnWidths;
            SetSortAdornerLayer();
        }

        /// <summary>
        /// A column already on auto width (NaN) is first pinned to its ActualWidth, so the
        /// following NaN assignment is a real change and triggers a fresh auto-size to the new
        /// rows.
        /// </summary>
        private void AdjustColumnWidths(object sender, EventArgs e)
        {
            if (searchResultsListView.View is GridView view)
            {
                foreach (GridViewColumn c in view.Columns)
                {
                    if (double.IsNaN(c.Width))
                    {
                        c.Width = c.ActualWidth;
                    }

                    c.Width = double.NaN;
                }
            }
        }

        /// <summary>
        /// The adorner layer may not exist before the header loads, so the adorner is also set up
        /// once it does.
        /// </summary>
        private void timeColumn_Loaded(object sender, RoutedEventArgs e)
        {
            SetSortAdornerLayer();
        }

        private void timeColumn_Click(object sender, RoutedEventArgs e)
        {
            LogViewModel.OrderDescending = !LogViewModel.OrderDescending;
            LogViewModel.Search();
            SetSortAdornerLayer();
        }

        /// <summary>
        /// Does nothing until both the adorner layer and the view model exist. The old adorner is
        /// removed before a new one is added, so only one arrow is ever shown.
        /// </summary>
        private void SetSortAdornerLayer()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(timeColumn);
            if ((layer != null) && (LogViewModel != null))
            {
                if (SortAdorner != null)
                {
                    layer.Remove(SortAdorner);
                }

                SortAdorner = new ListViewSortAdorner(timeColumn);
                SortAdorner.Descending = LogViewModel.OrderDescending;

                AdornerLayer.GetAdornerLayer(timeColumn).Add(SortAdorner);
            }
        }
    }
}
