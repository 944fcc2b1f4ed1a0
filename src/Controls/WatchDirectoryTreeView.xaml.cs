/*
 * Edits the watch directories of the RuleViewModel in the DataContext. The buttons add or remove
 * entries in its WatchDirectories collection. Each delete button's Tag carries the directory view
 * model of its own row. A non-integer interval is reset when the text box loses focus.
 */
using FileJuggler.ViewModels;
using FileJuggler.ViewModels.RuleViewModels;
using FileJugglerCore.Monitor;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace FileJuggler.Controls
{
    /// <summary>
    /// Interaction logic for WatchDirectoryTreeView.xaml
    /// </summary>
    public partial class WatchDirectoryTreeView : UserControl
    {
        public WatchDirectoryTreeView()
        {
            InitializeComponent();
        }

        private void DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            var ruleViewModel = (RuleViewModel)DataContext;
            var button = (Button) sender;
            // The row's WatchDirectoryViewModel travels in the button's Tag, so the delete removes
            // exactly that entry.
            var selectedWatchDirectory = (WatchDirectoryViewModel)button.Tag;
            ruleViewModel.WatchDirectories.Remove(selectedWatchDirectory);
        }

        private void AddButtonClick(object sender, RoutedEventArgs e)
        {         
            var ruleViewModel = (RuleViewModel)DataContext;
            // A new entry starts with an empty path and with subdirectory watching on, for the
            // user to fill in.
            WatchDirectory watchDirectory = new WatchDirectory
            {
                Path = "",
                WatchSubDirs = true,
            };
            var watchDirectoryViewModel = new WatchDirectoryViewModel(watchDirectory);
            ruleViewModel.WatchDirectories.Add(watchDirectoryViewModel);
        }

        private void IntervalTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            int interval;
            // Any text that int.TryParse rejects, such as "abc" or blank, is replaced with "10".
            // Negative numbers parse and are kept as they are.
            if (!int.TryParse(((TextBox) sender).Text, out interval))
            {
                ((TextBox) sender).Text = "10";
            }
        }
    }
}
