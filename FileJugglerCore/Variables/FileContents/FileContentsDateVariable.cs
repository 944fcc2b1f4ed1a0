/*
 * Builds the regular expression that finds a date in a file's text, for the search that
 * FileContentsRegexVariableBase runs. With format elements, each element becomes a regex part and
 * the parts are joined in order. Otherwise the letters of InputDateOrder become number ranges
 * joined by a separator class. With neither, no expression is built and the variable's value is
 * empty.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// Finds a date in a file's contents. FormatPattern holds date format elements (yyyy, MM, dd, ...)
    /// and typed text stored escaped (Regex.Escape), as the pattern editor writes them; the date is the
    /// text that matches them. With no pattern, InputDateOrder ("dmy", "mdy", "ymd", ...) finds a date
    /// written in numbers in that order, separated by '.', '/', '-' or a space.
    /// </summary>
    public class FileContentsDateVariable : FileContentsRegexVariableBase
    {
        public List<string> FormatPattern { get; set; } = new List<string>();

        public string InputDateOrder { get; set; }

        protected override Regex CreateRegex()
        {
            string pattern;
            if (FormatPattern.Count > 0)
            {
                pattern = string.Concat(FormatPattern.Select(ElementToRegex));
            }
            else if (!string.IsNullOrEmpty(InputDateOrder))
            {
                // For example, "dmy" gives day, separator, month, separator, year, which matches
                // "31.05.2024" and "1/5/24". The outer lookarounds stop a match from starting or
                // ending inside a longer number.
                pattern = @"(?<!\d)" + string.Join(@"[./\- ]", InputDateOrder.Select(OrderPartToRegex)) + @"(?!\d)";
            }
            else
            {
                return null;
            }

            return TryCreateRegex(pattern, RegexOptions.IgnoreCase);
        }

        private static string ElementToRegex(string element)
        {
            DateTimeFormatInfo format = CultureInfo.CurrentCulture.DateTimeFormat;
            switch (element)
            {
                case "yyyy":
                    // The lookarounds keep digits from being taken out of a longer number, so
                    // "12345" gives no year.
                    return @"(?<!\d)\d{4}(?!\d)";
                case "yy":
                case "mm":
                case "ss":
                    return @"(?<!\d)\d{2}(?!\d)";
                case "MM":
                case "dd":
                case "HH":
                case "hh":
                    // One or two digits, so both "5" and "05" match. Unlike the InputDateOrder
                    // parts, these digits are not checked against a range.
                    return @"(?<!\d)\d{1,2}(?!\d)";
                case "MMMM":
                    // Only the current culture's names are used, and each name is escaped.
                    return Alternatives(format.MonthNames);
                case "dddd":
                    return Alternatives(format.DayNames);
                case "ddd":
                    return Alternatives(format.AbbreviatedDayNames);
                case "tt":
                    return Alternatives(new[] { format.AMDesignator, format.PMDesignator });
                default:
                    // Other elements are used as written, so typed text must already be escaped.
                    return element;
            }
        }

        private static string OrderPartToRegex(char part)
        {
            switch (part)
            {
                case 'd':
                    return "(?:0?[1-9]|[12][0-9]|3[01])";
                case 'm':
                    return "(?:0?[1-9]|1[0-2])";
                default:
                    // Any other letter takes the year. Four digits are tried first, so "2024" is
                    // not matched as "20".
                    return @"(?:\d{4}|\d{2})";
            }
        }

        private static string Alternatives(IEnumerable<string> names)
        {
            // Empty names are left out because an empty alternative would match at every position.
            return "(?:" + string.Join("|", names.Where(n => !string.IsNullOrEmpty(n)).Select(Regex.Escape)) + ")";
        }

        public override object Clone()
        {
            var clone = (FileContentsDateVariable)base.Clone();
            // Gives the clone its own element list.
            clone.FormatPattern = new List<string>(FormatPattern);
            return clone;
        }
    }
}
