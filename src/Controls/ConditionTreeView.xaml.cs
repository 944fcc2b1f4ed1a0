/*
 * Shows a rule's condition tree and lets the user add child conditions, delete conditions and move
 * child conditions by drag and drop. It also reports which condition type the user is working
 * with. Each add and delete button carries its ConditionSwitcherViewModel in Tag.
 * ConditionGotFocus is raised with a Type in three cases: after a child is added, when a content
 * control bound to a switcher gets focus, and when a combo box selects a new class. Dragging uses
 * the same threshold check as the action tree, but only switchers marked IsChild can be dropped,
 * and only onto a child target. A moved condition is re-parented under the target's parent.
 */
using FileJuggler.Annotations;
using FileJuggler.ViewModels;
using FileJuggler.ViewModels.Conditions;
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
    /// <summary>
    /// Event data for ConditionGotFocus. ConditionType holds either a condition's runtime type or a
    /// RegisteredClassViewModel's Type.
    /// </summary>
    public class ConditionGotFocusEventArgs : EventArgs
    {
        [UsedImplicitly] public Type ConditionType { get; set; }
    }

    public partial class ConditionTreeView : UserControl
    {
        private Point dragStartPosition;

        public ConditionTreeView()
        {
            InitializeComponent();

            // Merges the application's condition view resources into this control, so resources
            // defined there resolve inside it.
            Resources.MergedDictionaries.Add((Application.Current as App).Conditions.Views);
        }

        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var viewModel = (ConditionSwitcherViewModel)button.Tag;
            viewModel.CreateChildCondition();

            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler. The type reported is that of the clicked switcher's own
            // Condition, read after the child is created.
            EventHandler<ConditionGotFocusEventArgs> handler = ConditionGotFocus;
            if (handler != null)
            {
                ConditionGotFocusEventArgs args = new ConditionGotFocusEventArgs();
                args.ConditionType = viewModel.Condition.GetType();
                handler(this, args);
            }
        }

        private void DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            ConditionSwitcherViewModel item = (ConditionSwitcherViewModel)button.Tag;
            // The clicked item's Parent is cast to ConditionSwitcherViewModel, and the item is
            // taken out of that parent's Children.
            ConditionSwitcherViewModel parent = (ConditionSwitcherViewModel)item.Parent;
            parent.Children.Remove(item);
        }

        public event EventHandler<ConditionGotFocusEventArgs> ConditionGotFocus;

        private void DescendantContentControlGotFocus(object sender, RoutedEventArgs e)
        {
            EventHandler<ConditionGotFocusEventArgs> handler = ConditionGotFocus;
            if (sender != null && handler != null)
            {
                var control = (ContentControl)sender;
                // Controls whose DataContext is missing, or is not exactly a
                // ConditionSwitcherViewModel, raise nothing. A subclass would also be ignored.
                if (control.DataContext == null || control.DataContext.GetType() != typeof(ConditionSwitcherViewModel))
                    return;

                var switcher = (ConditionSwitcherViewModel)control.DataContext;
                ConditionGotFocusEventArgs args = new ConditionGotFocusEventArgs();
                args.ConditionType = switcher.Condition.GetType();

                handler(this, args);
            }
        }

        private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EventHandler<ConditionGotFocusEventArgs> handler = ConditionGotFocus;
            // Only a change that adds an item raises the event. The first added item is cast to
            // RegisteredClassViewModel, and its Type is reported instead of a condition's runtime
            // type.
            if (e.AddedItems.Count > 0 && handler != null)
            {
                var combobox = (RegisteredClassViewModel)e.AddedItems[0];
                ConditionGotFocusEventArgs args = new ConditionGotFocusEventArgs();
                args.ConditionType = combobox.Type;

                handler(this, args);
            }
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
                // compare exact types, so subclasses are not excluded.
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
                    if (treeViewItem == null || treeViewItem.DataContext == null) return;

                    DragParameters dragParameters = new DragParameters();
                    dragParameters.TreeViewItem = treeViewItem;
                    dragParameters.DragData = new DataObject(treeViewItem.DataContext);

                    try
                    {
                        // Runs DoDragDrop synchronously on the UI thread, and the call blocks
                        // until the drag ends. Exceptions that escape are reported instead of
                        // propagating.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new ParameterizedThreadStart(DoDragDrop), dragParameters);
                    }
                    catch (Exception exc)
                    {
                        new ExceptionReporter().ReportException(exc, false, false); 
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
            if (!e.Data.GetDataPresent(typeof(ConditionSwitcherViewModel)))
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            var data = (ConditionSwitcherViewModel)e.Data.GetData(typeof(ConditionSwitcherViewModel));
            // Root conditions, whose IsChild is false, are refused even though the data type
            // matches.
            if (!data.IsChild)
                e.Effects = DragDropEffects.None;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ConditionSwitcherViewModel)))
            {
                // First get the dragged item
                ConditionSwitcherViewModel data = (ConditionSwitcherViewModel)e.Data.GetData(typeof(ConditionSwitcherViewModel));
                // The same IsChild rule is enforced again at drop time, so a root condition is
                // never moved even if the enter check was bypassed.
                if (!data.IsChild) return;
                                
                TreeViewItem treeViewItem = DragDropHelper.FindTreeViewItem((DependencyObject)e.OriginalSource);
                if (treeViewItem == null || treeViewItem.DataContext == null  || treeViewItem.DataContext.GetType() != typeof(ConditionSwitcherViewModel)) return;

                // Find the target switcher
                ConditionSwitcherViewModel target = (ConditionSwitcherViewModel)treeViewItem.DataContext;
                // Dropping onto a switcher that is not a child leaves the tree unchanged.
                if (target.IsChild)
                {
                    // Move item to target location
                    int index = target.Parent.Children.IndexOf(target);
                    // The removal must come before Parent is reassigned, since data.Parent is what
                    // locates the list the item is leaving.
                    data.Parent.Children.Remove(data);
                    data.Parent = target.Parent;
                    target.Parent.Children.Insert(index, data);
                }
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
