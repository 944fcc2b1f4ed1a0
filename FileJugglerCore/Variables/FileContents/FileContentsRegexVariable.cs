using System;
using System.Text.RegularExpressions;
using LiteDB;

namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// Finds text in a file's contents with a regular expression written by the user.
    /// </summary>
    public class FileContentsRegexVariable : FileContentsRegexVariableBase
    {
        public string RegularExpression { get; set; }

        public bool IgnoreCase { get; set; }

        public RegexCaptureGroupUsage CaptureGroupUsage { get; set; }

        /// <summary>
        /// Why RegularExpression is not a valid expression, null when it is.
        /// </summary>
        [BsonIgnore]
        public string SyntaxError
        {
            get
            {
                try
                {
                    new Regex(RegularExpression ?? "");
                    return null;
                }
                catch (ArgumentException exception)
                {
                    return exception.Message;
                }
            }
        }

        protected override Regex CreateRegex()
        {
            return TryCreateRegex(RegularExpression, IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        protected override Group GetCapture(Match match)
        {
            if (CaptureGroupUsage == RegexCaptureGroupUsage.FirstCaptureGroup && match.Groups.Count > 1)
            {
                return match.Groups[1];
            }

            return null;
        }
    }
}
