/*
 * Supplies the .NET custom date and time format specifiers offered to users, each mapped to a
 * short description for display.
 */
using System.Collections.Generic;

namespace FileJuggler.ViewModels.Variables
{
    public static class DateFormatPatterns
    {
        public static Dictionary<string, string> GetDateFormatPatterns()
        {
            // A new dictionary is built on every call, so each caller can change its own copy
            // without affecting the others.
            return new Dictionary<string, string>
            {
                {"yyyy", "Year, 4 digits"},
                {"yy", "Year, 2 digits"}, 
                {"MM", "Month"},
                {"MMMM", "Month name"},
                {"dd", "Day"},
                {"dddd", "Weekday"},
                {"ddd", "Weekday short"},
                {"HH", "Hour, 24"},
                {"hh", "Hour, 12"},
                {"mm", "Minute"},
                {"ss", "Second"},
                {"tt", "AM/PM"}
            };
        }
    }
}
