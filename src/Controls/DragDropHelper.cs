/*
 * Finds the nearest TreeViewItem ancestor of an element in the visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FileJuggler.Controls
{
    public static class DragDropHelper
    {
        public static TreeViewItem FindTreeViewItem(DependencyObject originalSource)
        {
            DependencyObject dependencyObject = originalSource;
            // The start element itself is never tested. The walk stops with null at the root or at
            // any non-Visual.
            while (dependencyObject is Visual && (dependencyObject = VisualTreeHelper.GetParent(dependencyObject)) != null)
            {
                // An exact type match, so subclasses of TreeViewItem are not returned.
                if (dependencyObject.GetType() == typeof(TreeViewItem))
                {
                    return (TreeViewItem)dependencyObject;
                }
            }
            return null;
        }
    }
}
