/*
 * Shows a rule's actions in a tree and lets the user add, delete and reorder them. The add and
 * delete buttons act on the RuleViewModel set as DataContext, and each delete button's Tag carries
 * the action it removes. Reordering is a drag-and-drop gesture. The point stored on mouse down is
 * compared with each later move. Once the system drag threshold is passed a drag starts, and the
 * drop handler moves the dragged action to the index of the action it was dropped on.
 */
using FileJuggler.ViewModels.Actions;
using FileJuggler.ViewModels.RuleViewModels;
using FileJugglerCore.ExceptionReporting;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace FileJuggler.Controls
{
    public partial class ActionTreeView : UserControl
    {
        /// <summary>
        /// Root-relative point of the last left-button press. OnPreviewMouseMove measures drag
        /// distance from it.
        /// </summary>
        private Point dragStartPosition;

        public ActionTreeView()
        {
            InitializeComponent();

            // Merges the application's action view resources into this control, so resources
            // defined there resolve inside it.
            Resources.MergedDictionaries.Add((Application.Current as App).Actions.Views);
        }

        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            RuleViewModel viewModel = (RuleViewModel)DataContext;
            viewModel.AddAction();
        }

        private void DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            ActionSwitcherViewModel selectedAction = (ActionSwitcherViewModel)button.Tag;

            RuleViewModel viewModel = (RuleViewModel)DataContext;
            viewModel.Actions.Remove(selectedAction);
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.dragStartPosition = e.GetPosition(null);
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A press that starts in a TextBox or RichTextBox never starts a drag. The checks
                // compare exact types, so subclasses of these boxes are not excluded.
                if (e.OriginalSource.GetType() == typeof(TextBox)) return;
                // RichTextBox does not work for some reason..
                if (e.OriginalSource.GetType() == typeof(RichTextBox)) return;

                Point position = e.GetPosition(null);
                Vector diff = dragStartPosition - position;

                // A drag starts once the pointer has moved past the system minimum on either axis,
                // measured from the recorded press.
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    TreeViewItem treeViewItem = DragDropHelper.FindTreeViewItem((DependencyObject)e.OriginalSource);
                    // A null result from DragDropHelper.FindTreeViewItem, or an item with no
                    // DataContext, means there is nothing to drag.
                    if (treeViewItem == null || treeViewItem.DataContext == null) return;

                    DragParameters dragParameters = new DragParameters();
                    dragParameters.TreeViewItem = treeViewItem;
                    dragParameters.DragData = new DataObject(treeViewItem.DataContext);

                    try
                    {
                        // Dispatcher.Invoke on the UI thread runs DoDragDrop synchronously, and
                        // DragDrop.DoDragDrop blocks until the drag ends. Exceptions that escape
                        // go to ExceptionReporter instead of propagating.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ParameterizedThreadStart(DoDragDrop), dragParameters);
                    }
                    catch (Exception exc)
                    {
                        new ExceptionReporter().ReportException(exc, false, false); // No archive option, no manual option
                    }
                }
            }
        }

        private void DoDragDrop(object parameter)
        {
            DragParameters dragParameters = parameter as DragParameters;
            if (dragParameters != null)
            {
                DragDrop.DoDragDrop(dragParameters.TreeViewItem, dragParameters.DragData, DragDropEffects.Move);
            }
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Data without an ActionSwitcherViewModel is refused. Otherwise the effects are left
            // as the drag source offered them.
            if (!e.Data.GetDataPresent(typeof(ActionSwitcherViewModel)))
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ActionSwitcherViewModel)))
            {
                ActionSwitcherViewModel data = (ActionSwitcherViewModel)e.Data.GetData(typeof(ActionSwitcherViewModel));

                TreeViewItem treeViewItem = DragDropHelper.FindTreeViewItem((DependencyObject)e.OriginalSource);
                if (treeViewItem == null || treeViewItem.DataContext == null || treeViewItem.DataContext.GetType() != typeof(ActionSwitcherViewModel)) return;

                ActionSwitcherViewModel target = (ActionSwitcherViewModel)treeViewItem.DataContext;

                RuleViewModel viewModel = (RuleViewModel)DataContext;
                // The index is read before removal. With [A,B,C,D], dropping A on C gives index 2:
                // removing A leaves [B,C,D], and inserting at 2 gives [B,C,A,D]. Dropping D on B
                // gives index 1 and [A,D,B,C]. Dropping an item on itself leaves the order
                // unchanged.
                int targetIndex = viewModel.Actions.IndexOf(target);

                viewModel.Actions.Remove(data);
                viewModel.Actions.Insert(targetIndex, data);
            }
        }

        /// <summary>
        /// Bundles the tree item and its data, because ParameterizedThreadStart passes a single
        /// object.
        /// </summary>
        private class DragParameters
        {
            public TreeViewItem TreeViewItem;
            public DataObject DragData;
        }
    }
}
