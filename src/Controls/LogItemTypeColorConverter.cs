/*
 * Picks a background brush for a log entry from its LogItemType, so that each kind of entry shows
 * in its own colour through a binding.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Diagnostics;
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
    public class LogItemTypeColorConverter : IValueConverter
    {
        /// <summary>
        /// The brushes are created once per converter instance and shared by every entry it
        /// colours; two are custom opaque ARGB values, a mid grey for command output and a pale
        /// blue for queued actions.
        /// </summary>
        private SolidColorBrush commandOutputBg = new SolidColorBrush(Color.FromArgb(255, 150, 150, 150));
        private SolidColorBrush notificationBg = new SolidColorBrush(Colors.DarkSeaGreen);
        private SolidColorBrush errorBg = new SolidColorBrush(Colors.IndianRed);
        private SolidColorBrush debugBg = new SolidColorBrush(Colors.Orange);
        private SolidColorBrush queuedActionBg = new SolidColorBrush(Color.FromArgb(255, 176, 200, 234));
        /// <summary>
        /// Transparent lets the row's own background show for types that have no colour of their
        /// own.
        /// </summary>
        private SolidColorBrush defaultBg = new SolidColorBrush(Colors.Transparent);


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Requires the exact enum type; anything else throws, and a null value fails at
            // GetType.
            if (value.GetType() != typeof(FileJugglerCore.LogFile.LogItemType))
                throw new Exception("LogItemTypeColorConverter: Invalid input format: " + value.GetType().ToString());
            FileJugglerCore.LogFile.LogItemType t = (FileJugglerCore.LogFile.LogItemType)value;



            switch (t)
            {
                case FileJugglerCore.LogFile.LogItemType.Notification:
                    return notificationBg;
                case FileJugglerCore.LogFile.LogItemType.Error:
                    return errorBg;
                case FileJugglerCore.LogFile.LogItemType.Debug:
                    return debugBg;
                case FileJugglerCore.LogFile.LogItemType.QueuedAction:
                    return queuedActionBg;
                case FileJugglerCore.LogFile.LogItemType.CommandOutput:
                    return commandOutputBg;
                // Any other LogItemType value, including an undefined number cast to the enum,
                // gets the transparent brush.
                default:
                    return defaultBg;
            }
        }

        /// <summary>
        /// Colouring works one way only, so a binding that tries to write a brush back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
