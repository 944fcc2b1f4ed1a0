/*
 * Value converters that turn a TreeViewItem into a left indent that grows with its nesting depth.
 * The base class counts the enclosing TreeViewItems by walking the visual tree upward until it
 * reaches the TreeView. Each subclass returns Length times that depth as the left side of a
 * Thickness, or a zero Thickness for a value that is not a TreeViewItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace FileJuggler.Controls
{
    public abstract class LeftIndentationMultiplierConverter : IValueConverter
    {
        public double Length { get; set; }

        public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A top-level item returns 0, and an item two levels below it returns 2.
        /// </summary>
        protected int GetDepth(TreeViewItem item)
        {
            TreeViewItem parent;
            while ((parent = GetParent(item)) != null)
                return GetDepth(parent) + 1;
            return 0;
        }

        /// <summary>
        /// Skips panels and other visuals in between; reaching the TreeView makes the cast yield
        /// null, which ends the count.
        /// </summary>
        private TreeViewItem GetParent(TreeViewItem item)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(item);
            while (parent != null && !(parent is TreeViewItem || parent is TreeView))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as TreeViewItem;
        }
    }

    public class LeftMarginMultiplierConverter : LeftIndentationMultiplierConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TreeViewItem item = value as TreeViewItem;
            if (item == null)
                return new Thickness(0);

            // A Length of 16 at depth 2 gives a Thickness of (32,0,0,0).
            return new Thickness(Length * GetDepth(item), 0, 0, 0);
        }
    }

    public class LeftPaddingMultiplierConverter : LeftIndentationMultiplierConverter
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TreeViewItem item = value as TreeViewItem;
            if (item == null)
                return new Thickness(0);

            return new Thickness(Length * GetDepth(item), 0, 0, 0);
        }
    }
}
