/*
 * A tab hosting one rule group's editor, with buttons for closing and for saving then closing.
 */
using System.Windows;
using System.Windows.Controls;
using FileJuggler.ViewModels.RuleViewModels;

namespace FileJuggler.Controls
{
    public partial class RuleGroupTabItem : TabItem
    {
        public RuleGroupViewModel RuleGroupViewModel { get; }
        public RuleGroupTabItem(RuleGroupViewModel ruleGroupViewModel)
        {
            RuleGroupViewModel = ruleGroupViewModel;
            // Setting the DataContext before InitializeComponent lets the XAML bindings see the
            // view model as soon as they are created.
            DataContext = ruleGroupViewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Unmodified groups close at once. Otherwise the user chooses: Yes saves then closes, No
        /// closes without saving, and Cancel leaves the tab open.
        /// </summary>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (RuleGroupViewModel.Modified)
            {
                MessageBoxResult result = MessageBox.Show("Do you want to save changes?", RuleGroupViewModel.Description, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        RuleGroupViewModel.Save();
                        RuleGroupViewModel.Close();
                        break;
                    case MessageBoxResult.No:
                        RuleGroupViewModel.Close();
                        break;
                }
            }
            else
            {
                RuleGroupViewModel.Close();
            }
        }

        private void SaveAndCloseButtonClick(object sender, RoutedEventArgs e)
        {
            RuleGroupViewModel.Save();
            RuleGroupViewModel.Close();
        }
    }
}
