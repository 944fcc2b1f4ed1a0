using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FileJugglerCore.Conditions;
using FileJugglerCore.FileContentReading;
using FileJugglerCore.Log;
using LiteDB;

namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// A variable whose value is found in a file's contents by a regular expression that each kind of
    /// variable builds from its own settings. Occurrence chooses the first or last match.
    /// </summary>
    public abstract class FileContentsRegexVariableBase : Variable
    {
        public ContentOccurrence Occurrence { get; set; }

        public override Type ConditionType => typeof(TextVariableCondition);

        /// <summary>
        /// Position of the value found by the last ExtractFromText, null when nothing was found.
        /// </summary>
        [BsonIgnore]
        public FileContentsPreviewPosition PreviewPosition { get; private set; }

        public override string GetValue(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            string text;
            try
            {
                text = FileContentReader.Create(fileInformation.FileInfo).ReadContent();
            }
            catch (FileContentReaderException exception)
            {
                logger?.Warning("Could not read the contents of {file}: {error}", fileInformation.FullName, exception.Message);
                text = null;
            }

            // The value is kept local: rules running at the same time share this variable.
            return Content = Find(text, out _) ?? "";
        }

        /// <summary>
        /// Searches the text and sets Content to the value found (null when nothing is found) and PreviewPosition.
        /// </summary>
        public void ExtractFromText(string text)
        {
            Content = Find(text, out FileContentsPreviewPosition position);
            PreviewPosition = position;
        }

        private string Find(string text, out FileContentsPreviewPosition position)
        {
            position = null;
            Regex regex = CreateRegex();
            if (regex == null || string.IsNullOrEmpty(text))
            {
                return null;
            }

            MatchCollection matches = regex.Matches(text);
            if (matches.Count == 0)
            {
                return null;
            }

            Match match = Occurrence == ContentOccurrence.Last ? matches[matches.Count - 1] : matches[0];
            Group capture = GetCapture(match);
            bool captured = capture != null && capture.Success;
            position = new FileContentsPreviewPosition
            {
                MatchIndex = match.Index,
                MatchLength = match.Length,
                CaptureIndex = captured ? capture.Index : (int?)null,
                CaptureLength = captured ? capture.Length : (int?)null
            };
            return capture != null ? capture.Value : GetMatchValue(match.Value);
        }

        /// <summary>
        /// The expression to search with, null when the settings give none.
        /// </summary>
        protected abstract Regex CreateRegex();

        /// <summary>
        /// The capture group whose text is the value instead of the whole match, null for the whole match.
        /// </summary>
        protected virtual Group GetCapture(Match match)
        {
            return null;
        }

        protected virtual string GetMatchValue(string matchedText)
        {
            return matchedText;
        }

        protected static Regex TryCreateRegex(string pattern, RegexOptions options)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return null;
            }

            try
            {
                return new Regex(pattern, options);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Finds any of the texts (trimmed, empty ones skipped), ignoring case; at one position the first listed wins.
        /// </summary>
        protected static Regex CreateListRegex(IEnumerable<string> texts)
        {
            return TryCreateRegex(
                string.Join("|", texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => Regex.Escape(t.Trim()))),
                RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The first of the texts that the matched text stands for.
        /// </summary>
        protected static int FindListIndex(IList<string> texts, string matchedText)
        {
            for (int i = 0; i < texts.Count; i++)
            {
                if (texts[i] != null && string.Equals(texts[i].Trim(), matchedText, StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
