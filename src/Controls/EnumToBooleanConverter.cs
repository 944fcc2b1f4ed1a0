/*
 * A binding converter that maps a value to a boolean by comparing it with the converter parameter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace FileJuggler.Controls
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Enum Equals also compares types, so the parameter must be the enum value itself, not
            // its name as a string.
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unchecking returns Binding.DoNothing, so only the checked option writes its
            // parameter back.
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
