/*
 * Turns a log entry's DateTime into display text for a binding, and shows nothing for entries that
 * carry no time.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

using FileJuggler;
using FileJuggler.ViewModels;
using FileJuggler.ViewModels.Conditions;
using FileJuggler.ViewModels.Actions;
using FileJuggler.Misc;
using FileJuggler.EventWatchers;
using FileJuggler.LogFile;
using FileJuggler.Windows;
using FileJuggler.Controls;
using FileJugglerCore;
using FileJugglerCore.Conditions;
using FileJugglerCore.Actions;


namespace FileJuggler.Controls
{
    public class LogItemTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed DateTime is accepted; any other type throws, and a null value fails at
            // GetType.
            if (value.GetType() != typeof(DateTime))
                throw new Exception("LogItemTimeConverter: Invalid input format: " + value.GetType().ToString());
            DateTime time = (DateTime)value;

            // DateTime.MinValue marks an entry without a time and becomes an empty string; any
            // other time uses the current culture's general date and time pattern.
            if (time == DateTime.MinValue)
                return "";
            else
                return time.ToString(CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
