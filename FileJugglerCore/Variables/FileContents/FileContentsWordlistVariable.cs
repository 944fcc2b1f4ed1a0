using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// Searches a file's contents for words or phrases, ignoring case, and returns the first one found as listed.
    /// </summary>
    public class FileContentsWordlistVariable : FileContentsRegexVariableBase
    {
        public List<string> Words { get; set; } = new List<string>();

        protected override Regex CreateRegex()
        {
            return CreateListRegex(Words);
        }

        protected override string GetMatchValue(string matchedText)
        {
            int index = FindListIndex(Words, matchedText);
            return index < 0 ? matchedText : Words[index].Trim();
        }

        public override object Clone()
        {
            var clone = (FileContentsWordlistVariable)base.Clone();
            clone.Words = new List<string>(Words);
            return clone;
        }
    }
}
