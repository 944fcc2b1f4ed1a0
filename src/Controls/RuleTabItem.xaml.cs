/*
 * Hosts one rule's editor as a tab whose bindings go to the given RuleViewModel. When a condition
 * in the condition tree gets focus, its condition type is passed to the file list. Closing asks to
 * save only when the rule is modified. On resize, the file list gets the height the other rows
 * leave free.
 */
using System.Windows;
using System.Windows.Controls;
using FileJuggler.ViewModels.RuleViewModels;

namespace FileJuggler.Controls
{
    /// <summary>
    /// Interaction logic for RuleTabItem.xaml
    /// </summary>
    public partial class RuleTabItem : TabItem
    {
        public RuleViewModel RuleViewModel { get; }

        public RuleTabItem(RuleViewModel ruleViewModel)
        {
            // The view model is stored and made the DataContext before InitializeComponent, so the
            // XAML bindings resolve against it from the start.
            RuleViewModel = ruleViewModel;
            DataContext = RuleViewModel;

            InitializeComponent();

            // conditionTreeView exists only after InitializeComponent, so this subscription must
            // come after it.
            conditionTreeView.ConditionGotFocus += ConditionTreeViewOnConditionGotFocus;
        }

        private void ConditionTreeViewOnConditionGotFocus(object sender, ConditionGotFocusEventArgs conditionGotFocusEventArgs)
        {
            fileList.ChangingConditionType = conditionGotFocusEventArgs.ConditionType;
        }

        public void CancelFileList()
        {
            fileList.Cancel();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            if (RuleViewModel.Modified)
            {
                // Cancel, or closing the message box, falls to default and returns, leaving the
                // tab and the rule untouched.
                switch (MessageBox.Show("Do you want to save changes?", RuleViewModel.Description, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning))
                {
                    case MessageBoxResult.Yes:
                        RuleViewModel.Save();
                        RuleViewModel.Close();
                        break;
                    case MessageBoxResult.No:
                        RuleViewModel.Close();
                        break;
                    default:
                        return;
                }
            }
            else
            {
                RuleViewModel.Close();
            }
        }

        private void TabItemSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The fixed rows plus a 10 margin are subtracted from the new tab height. For example,
            // a height of 600 with rows totalling 300 gives 290. With rows totalling 560 it gives
            // 30, which is clamped to 75 below.
            var availableSize = e.NewSize.Height - (descriptionRow.ActualHeight + monitorRow.ActualHeight + conditionsRow.ActualHeight + actionsRow.ActualHeight + 10);
            if (availableSize > 75)
            {
                fileList.Height = availableSize;
            }
            else
            {
                fileList.Height = 75;
            }
        }

        private void DescriptionTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Only the exact text "New Rule" is cleared, so any edited description stays as it is.
            if (textBox.Text == "New Rule")
            {
                textBox.Text = "";
            }
        }
    }
}
