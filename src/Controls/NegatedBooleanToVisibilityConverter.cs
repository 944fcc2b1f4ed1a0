/*
 * Turns a bool into a Visibility so an element is hidden when a flag is true. Conversion works in
 * one direction only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace FileJuggler.Controls
{
	// Converts a boolean to a visibility value, which is Collapsed if the bool is true and Visible otherwise
	public class NegatedBooleanToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The type must be exactly bool; any other type throws, and a null value throws
			// NullReferenceException at the GetType call.
			if (value.GetType() != typeof(bool))
			{
				throw new Exception("BoolToVisibilityConverter: Invalid input format: " + value.GetType().ToString());
			}

			return (bool)value ? Visibility.Collapsed : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
