using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// Finds text in a file's contents that matches a pattern, ignoring case. The pattern's elements are
    /// regular expression parts: the pattern editor stores typed text escaped (Regex.Escape), so the
    /// elements joined are the expression.
    /// </summary>
    public class FileContentsPatternVariable : FileContentsRegexVariableBase
    {
        public List<string> Match { get; set; } = new List<string>();

        protected override Regex CreateRegex()
        {
            return TryCreateRegex(string.Concat(Match), RegexOptions.IgnoreCase);
        }

        public override object Clone()
        {
            var clone = (FileContentsPatternVariable)base.Clone();
            clone.Match = new List<string>(Match);
            return clone;
        }
    }
}
