/*
 * Shows rules as a tree and lets the user move a rule or group by dragging it onto another item. A
 * press records the start point, and once the mouse moves past the system drag threshold the
 * item's view model is marked Dragged and a blocking DragDrop.DoDragDrop starts. While the drag
 * runs, OnDragEnter picks and checks the target item and attaches a marker adorner, and
 * SetDropPosition chooses Above, Inside or Below and the list the item would land in. These
 * choices are kept in shared fields that DoDragDrop reads after the drag returns, to work out a
 * parent and index for ControllerViewModel.DragDropMove.
 */
using FileJugglerCore.ExceptionReporting;
using FileJuggler.ViewModels;
using FileJuggler.ViewModels.RuleViewModels;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace FileJuggler.Controls
{
	/// <summary>
	/// Interaction logic for RuleTreeView.xaml
	/// </summary>
	public partial class RuleTreeView : System.Windows.Controls.UserControl
	{
		public RuleTreeView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Bundles the source item and the drag payload into one object, because the
		/// ParameterizedThreadStart delegate passed to Dispatcher.Invoke takes a single argument.
		/// </summary>
		private class DragParameters
		{
			public TreeViewItem TreeViewItem { get; set; }
			public DataObject Data { get; set; }
		}

		/// <summary>
		/// Opens the button's own context menu on a normal click, 200 wide and anchored below the
		/// button, because setting PlacementTarget makes the menu position itself relative to the
		/// button.
		/// </summary>
		private void RuleMoreButtonClick(object sender, RoutedEventArgs e)
		{
			if (sender != null)
			{
				FrameworkElement element = (FrameworkElement)sender;
				if (element.ContextMenu != null)
				{
					element.ContextMenu.PlacementTarget = element;
					element.ContextMenu.Width = 200;
					element.ContextMenu.Placement = PlacementMode.Bottom;
					element.ContextMenu.IsOpen = true;
				}
			}
		}

		#region drag&drop
		/// <summary>
		/// Measured relative to the root element, and compared against later mouse positions in the
		/// same coordinates to decide when a drag begins.
		/// </summary>
		private Point dragStartPosition;

		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			dragStartPosition = e.GetPosition(null);
		}

		private void OnPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				Point currentPos = e.GetPosition(null);
				Vector difference = this.dragStartPosition - currentPos;

				// A drag starts only when the movement on either axis exceeds the system
				// threshold. For example, a 2 pixel jitter below a 4 pixel minimum on both axes
				// does not start a drag.
				if (Math.Abs(difference.X) > SystemParameters.MinimumHorizontalDragDistance ||
					Math.Abs(difference.Y) > SystemParameters.MinimumVerticalDragDistance)
				{
					// Clears any target left over from an earlier drag, so that DoDragDrop does
					// not move the item onto a stale target.
					this.targetTreeViewItem = null;

					TreeViewItem treeViewItem = DragDropHelper.FindTreeViewItem(e.OriginalSource as DependencyObject);
					if (treeViewItem == null || treeViewItem.DataContext == null)
					{
						return;
					}

					// If this is not a TreeViewItemViewModel then it is not a rule. For now we don't need to do anything in that case
					if (!(treeViewItem.DataContext is TreeViewItemViewModel))
					{
						return;
					}

					TreeViewItemViewModel treeViewItemViewModel = (TreeViewItemViewModel)treeViewItem.DataContext;
					treeViewItemViewModel.Dragged = true;

					DragParameters dragParameters = new DragParameters();
					dragParameters.TreeViewItem = treeViewItem;
					// Keyed by the TreeViewItemViewModel type, which is the key that OnDragEnter
					// and DoDragDrop use to recognise and read the payload.
					dragParameters.Data = new DataObject(typeof(TreeViewItemViewModel), treeViewItemViewModel);

					try
					{
						// Invoke runs synchronously, so this call returns only after the whole
						// drag and the resulting move have finished.
						System.Windows.Application.Current.Dispatcher.Invoke(
							System.Windows.Threading.DispatcherPriority.Normal, new ParameterizedThreadStart(this.DoDragDrop), dragParameters);
					}
					catch (Exception exception)
					{
						// Any exception from the drag or the move, including the target-not-found
						// case, ends up here instead of reaching the caller.
						new ExceptionReporter().ReportException(exception, false, false);
					}
				}
			}
		}

		private void DoDragDrop(object parameter)
		{
			DragParameters dragParameters = parameter as DragParameters;
			if (dragParameters != null)
			{
				// Blocks until the user drops or cancels. During that time OnDragEnter and
				// OnDragOver fill targetTreeViewItem, targetList and DropPosition.
				DragDropEffects dropEffects = DragDrop.DoDragDrop(dragParameters.TreeViewItem, dragParameters.Data, DragDropEffects.Move);

				// Set item to not-dragged
				if (dragParameters.Data.GetDataPresent(typeof(TreeViewItemViewModel)))
				{
					TreeViewItemViewModel item = (TreeViewItemViewModel)dragParameters.Data.GetData(typeof(TreeViewItemViewModel));
					if (item != null)
					{
						item.Dragged = false;
					}

					// Remove the dragged-over visual effect
					this.RemoveCurrentDragAdorner();

					// A move happens only if the item was dropped (not cancelled or released outside
					// the tree) and the last drag event left a valid target. An invalid target sets
					// targetTreeViewItem to null, which skips the move.
					if (dropEffects != DragDropEffects.None && this.targetTreeViewItem != null && this.targetList != null && item != null)
					{
						TreeViewItemViewModel targetTreeViewItemViewModel = (TreeViewItemViewModel)this.targetTreeViewItem.DataContext;

						// Find the new parent of item and the position to insert it to
						TreeViewItemViewModel newParent;
						int insertPosition;
						// targetList is the target's own Children only when SetDropPosition chose
						// Inside. In that case the item goes first in the group, and the group is
						// expanded so the moved item stays visible.
						if (object.ReferenceEquals(this.targetList, targetTreeViewItemViewModel.Children))
						{
							insertPosition = 0;
							targetTreeViewItemViewModel.IsExpanded = true;
							newParent = targetTreeViewItemViewModel;
						}
						else
						{
							// A null parent matches the top-level Rules list that SetDropPosition
							// chooses when the target has no Parent.
							newParent = targetTreeViewItemViewModel.Parent ?? null;
							// Above inserts at the target's index and Below inserts after it. For
							// example, a target at index 2 gives 2 for Above and 3 for Below.
							insertPosition = this.targetList.IndexOf(targetTreeViewItemViewModel);
							if (this.DropPosition == DropPosition.Below)
							{
								insertPosition++;
							}

							// DragDropMove counts the index after the dragged item is removed, so an item
							// that stands before the target in the same list shifts the index down by one.
							int draggedIndex = this.targetList.IndexOf(item);
							if (draggedIndex != -1 && draggedIndex < insertPosition)
							{
								insertPosition--;
							}

							// A result of -1 aborts the move with an exception instead of passing
							// an invalid index on.
							if (insertPosition == -1)
							{
								throw new Exception("Item not found in source list");
							}
						}

						// Clamps the index so it never points past the end of the list.
						if (insertPosition > this.targetList.Count)
						{
							insertPosition = this.targetList.Count;
						}

						// Requires the control's DataContext to be a ControllerViewModel;
						// otherwise the call below throws NullReferenceException.
						ControllerViewModel controller = this.DataContext as ControllerViewModel;
						controller.DragDropMove(item, newParent, insertPosition);
					}
				}
			}
		}


		private DropPosition dropPosition;
		private TreeViewItem targetTreeViewItem;
		private ObservableCollection<TreeViewItemViewModel> targetList;
		private RuleTreeViewDragAdorner dragOverAdorner;

		/// <summary>
		/// The adorner is refreshed only when the value actually changes, so the repeated DragOver
		/// events do not force a layer update each time.
		/// </summary>
		private DropPosition DropPosition
		{
			get
			{
				return this.dropPosition;
			}

			set
			{
				if (value != this.dropPosition)
				{
					this.dropPosition = value;
					this.UpdateAdornerPosition();
				}
			}
		}

		private void OnDragEnter(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(typeof(TreeViewItemViewModel)))
			{
				return;
			}

			TreeViewItemViewModel draggedItem = (TreeViewItemViewModel)e.Data.GetData(typeof(TreeViewItemViewModel));

			this.targetTreeViewItem = null;
			DependencyObject current = (DependencyObject)e.OriginalSource;
			// Walks up the visual tree from the element under the pointer to the nearest
			// TreeViewItem. The walk stops when it reaches a non-Visual or runs past the root,
			// where GetParent returns null.
			while (current is Visual)
			{
				RuleTreeViewDragAdorner adorner = current as RuleTreeViewDragAdorner;
				if (adorner != null)
				{
					// The adorner sits in the AdornerLayer and not under the item, so a hit on the
					// marker jumps to the item it decorates.
					current = adorner.AdornedElement;
				}

				TreeViewItem c = current as TreeViewItem;
				if (c != null)
				{
					this.targetTreeViewItem = c;
					break;
				}

				current = VisualTreeHelper.GetParent(current);
			}

			// Check whether this attempted drop is valid. This check could be improved, 
			// but for now it just checks whether the drag target is the dragged item itself
			bool isValidDrop = true;
			isValidDrop &= this.targetTreeViewItem?.DataContext != null && this.targetTreeViewItem.DataContext is TreeViewItemViewModel;
			TreeViewItemViewModel targetItem = null;
			if (isValidDrop)
			{
				targetItem = (TreeViewItemViewModel)this.targetTreeViewItem.DataContext;
				isValidDrop &= draggedItem != targetItem;
			}

			// Check that the target item is not a descendant of the dragged item
			if (isValidDrop)
			{
				// The walk starts at the target itself and climbs through Parent. If it meets the
				// dragged item, the target is inside the dragged subtree, and the drop would make
				// the item its own ancestor.
				TreeViewItemViewModel parent = targetItem;
				while (parent != null)
				{
					if (object.ReferenceEquals(parent, draggedItem))
					{
						isValidDrop = false;
						break;
					}

					parent = parent.Parent;
				}
			}

			if (!isValidDrop)
			{
				// Clears the marker and the target, so OnDragOver refuses the drop and DoDragDrop
				// skips the move.
				this.RemoveCurrentDragAdorner();
				this.targetTreeViewItem = null;
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return;
			}

			// A new adorner is created only when the target item changes; moving within the same
			// item reuses the existing marker.
			if (this.dragOverAdorner == null || !object.ReferenceEquals(this.dragOverAdorner.AdornedElement, this.targetTreeViewItem))
			{
				this.RemoveCurrentDragAdorner();
				this.dragOverAdorner = new RuleTreeViewDragAdorner(this.targetTreeViewItem) { AdornerPosition = this.DropPosition };
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.targetTreeViewItem);
				layer.Add(this.dragOverAdorner);

				e.Effects = DragDropEffects.Move;
				e.Handled = true;
			}

			this.SetDropPosition(e);
		}

		private void OnDragOver(object sender, DragEventArgs e)
		{
			// Without a valid target from OnDragEnter, every DragOver refuses the drop.
			if (this.targetTreeViewItem == null)
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
				return;
			}

			this.SetDropPosition(e);
		}

		private void SetDropPosition(DragEventArgs dragEventArgs)
		{
			if (this.targetTreeViewItem != null && this.targetTreeViewItem.DataContext != null)
			{
				TreeRuleItemViewModel targetTreeRuleItemViewModel = this.targetTreeViewItem.DataContext as TreeRuleItemViewModel;
				// Only TreeRuleItemViewModel targets get a position; for any other view model,
				// DropPosition and targetList keep their previous values.
				if (targetTreeRuleItemViewModel != null)
				{
					if (this.targetTreeViewItem.DataContext is TreeRuleGroupViewModel)
					{
						// A rule group
						Border border = FindDescendantVisualOfType<Border>(this.targetTreeViewItem);
						Point pointRelativeToItem = dragEventArgs.GetPosition(border);
						// An expanded group that has children is split in halves, so the only
						// choices are Above and Inside.
						if (((TreeRuleGroupViewModel)targetTreeViewItem.DataContext).Children.Any() && this.targetTreeViewItem.IsExpanded)
						{
							// Expanded group. Valid drop positions are above or inside
							if (pointRelativeToItem.Y < border.ActualHeight / 2)
							{
								this.DropPosition = DropPosition.Above;
							}
							else
							{
								this.DropPosition = DropPosition.Inside;
							}
						}
						else
						{
							// Empty or collapsed group. Valid drop positions are above, inside, or below
							double dropSegmentHeight = border.ActualHeight / 3;
							if (pointRelativeToItem.Y < dropSegmentHeight)
							{
								this.DropPosition = DropPosition.Above;
							}
							else if (pointRelativeToItem.Y > dropSegmentHeight && pointRelativeToItem.Y < dropSegmentHeight * 2)
							{
								this.DropPosition = DropPosition.Inside;
							}
							else
							{
								this.DropPosition = DropPosition.Below;
							}
						}
					}

					if (this.targetTreeViewItem.DataContext is TreeRuleViewModel)
					{
						Point pointRelativeToItem = dragEventArgs.GetPosition(targetTreeViewItem);
						// A rule has no Inside zone: the top half of the item means Above and the
						// rest means Below.
						if (pointRelativeToItem.Y < this.targetTreeViewItem.ActualHeight / 2)
						{
							this.DropPosition = DropPosition.Above;
						}
						else
						{
							this.DropPosition = DropPosition.Below;
						}
					}

					if (this.DropPosition == DropPosition.Inside)
					{
						this.targetList = targetTreeRuleItemViewModel.Children;
					}
					else
					{
						// Above and Below insert among the target's siblings. A target with no
						// Parent is top-level, so the controller's Rules list is used.
						this.targetList = targetTreeRuleItemViewModel.Parent?.Children ?? (this.DataContext as ControllerViewModel).Rules;
					}
				}
			}
		}

		private void UpdateAdornerPosition()
		{
			if (this.dragOverAdorner != null)
			{
				this.dragOverAdorner.AdornerPosition = this.DropPosition;
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.dragOverAdorner.AdornedElement);
				// Forces the layer to re-render so the marker moves to the new position straight
				// away.
				layer.Update();
			}
		}

		private void RemoveCurrentDragAdorner()
		{
			// The adorner is removed only if it is still attached to an element that has an
			// adorner layer, but the field is always cleared so the next target gets a new
			// adorner.
			if (this.dragOverAdorner?.AdornedElement != null)
			{
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.dragOverAdorner.AdornedElement);
				layer?.Remove(this.dragOverAdorner);
			}

			this.dragOverAdorner = null;
		}

		/// <summary>
		/// Searches depth-first, child by child, and returns the first visual whose type is exactly
		/// T; subclasses of T do not match. Returns null when nothing matches.
		/// </summary>
		private static T FindDescendantVisualOfType<T>(Visual myVisual) where T : Visual
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); ++i)
			{
				Visual child = (Visual)VisualTreeHelper.GetChild(myVisual, i);

				if (child.GetType() == typeof(T))
				{
					return (T)child;
				}
				else
				{
					T childOfChild = FindDescendantVisualOfType<T>(child);

					if (childOfChild != null)
					{
						return childOfChild;
					}
				}
			}

			return null;
		}
		#endregion
	}
}
