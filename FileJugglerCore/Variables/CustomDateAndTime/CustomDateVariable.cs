/*
 * Formats one of a file's dates through a list of elements the user builds. GetValue asks the
 * subclass's GetDate for the created, modified or accessed date. Format turns each element into
 * text and joins the results, and the text is kept in Content. Clone copies the element list so
 * that the copy can be edited apart from the original.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using FileJugglerCore.Conditions;
using FileJugglerCore.Log;

namespace FileJugglerCore.Variables.CustomDateAndTime
{
    /// <summary>
    /// A date of the file written by FormatPattern: each element is a .NET date format specifier
    /// (yyyy, yy, MM, MMMM, dd, dddd, ddd, HH, hh, mm, ss, tt) or a literal text run kept Regex-escaped.
    /// </summary>
    public abstract class CustomDateVariable : Variable
    {
        /// <summary>
        /// Elements found in this set are formatted as dates. Any other element is treated as
        /// literal text and unescaped.
        /// </summary>
        private static readonly HashSet<string> Specifiers = new HashSet<string>
        {
            "yyyy", "yy", "MM", "MMMM", "dd", "dddd", "ddd", "HH", "hh", "mm", "ss", "tt"
        };

        /// <summary>
        /// The default gives year-month-day, for example "2024-05-31".
        /// </summary>
        public List<string> FormatPattern { get; set; } = new List<string> { "yyyy", "-", "MM", "-", "dd" };

        public override Type ConditionType => typeof(TextVariableCondition);

        public abstract DateTime GetDate(RuleFileInformation fileInformation);

        public override string GetValue(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            return Content = Format(GetDate(fileInformation));
        }

        public string Format(DateTime date)
        {
            var text = new StringBuilder();
            foreach (var element in FormatPattern)
            {
                // Month and day names follow the current culture. For example, 31 May 2024 with
                // the elements yyyy, "\ " (an escaped space) and MMMM gives "2024 May" in an
                // English culture.
                text.Append(Specifiers.Contains(element)
                    ? date.ToString(element, CultureInfo.CurrentCulture)
                    : Regex.Unescape(element));
            }
            return text.ToString();
        }

        public override object Clone()
        {
            var clone = (CustomDateVariable)base.Clone();
            // MemberwiseClone copies only the list reference, so without a new list the clone and
            // the original would edit one FormatPattern.
            clone.FormatPattern = new List<string>(FormatPattern);
            return clone;
        }
    }

    public class CreatedCustomDateVariable : CustomDateVariable
    {
        public override DateTime GetDate(RuleFileInformation fileInformation) => fileInformation.Created;
    }

    public class ModifiedCustomDateVariable : CustomDateVariable
    {
        public override DateTime GetDate(RuleFileInformation fileInformation) => fileInformation.Modified;
    }

    public class AccessedCustomDateVariable : CustomDateVariable
    {
        public override DateTime GetDate(RuleFileInformation fileInformation) => fileInformation.Accessed;
    }
}
