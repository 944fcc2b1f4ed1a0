/*
 * Attached property that names the property a GridView column sorts by.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileJuggler.Controls
{
    public static class GridViewSort
    {
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.RegisterAttached("PropertyName", typeof(string), typeof(GridViewSort), new UIPropertyMetadata(null));

        public static void SetPropertyName(GridViewColumn column, string value)
        {
            column.SetValue(PropertyNameProperty, value);
        }
    }
}
