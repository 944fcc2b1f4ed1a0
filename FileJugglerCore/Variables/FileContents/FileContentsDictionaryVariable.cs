using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// Searches a file's contents for the Find texts of its dictionary, ignoring case, and returns the
    /// Return text of the first one found.
    /// </summary>
    public class FileContentsDictionaryVariable : FileContentsRegexVariableBase
    {
        public List<VariableDictionaryItem> Dictionary { get; set; } = new List<VariableDictionaryItem>();

        protected override Regex CreateRegex()
        {
            return CreateListRegex(Dictionary.Select(item => item.Find));
        }

        protected override string GetMatchValue(string matchedText)
        {
            int index = FindListIndex(Dictionary.Select(item => item.Find).ToList(), matchedText);
            return index < 0 ? null : Dictionary[index].Return;
        }

        public override object Clone()
        {
            var clone = (FileContentsDictionaryVariable)base.Clone();
            clone.Dictionary = Dictionary.Select(item => new VariableDictionaryItem { Find = item.Find, Return = item.Return }).ToList();
            return clone;
        }
    }
}
