/*
 * Edits a variable that finds text in file contents matching a pattern, and exposes the match
 * elements as a sequence.
 */
using System.Collections.Generic;
using FileJugglerCore.Variables.FileContents;

namespace FileJuggler.ViewModels.Variables
{
    public class FileContentsPatternVariableViewModel : FileContentsVariableBaseViewModel
    {
        private readonly FileContentsPatternVariable variable;

        public FileContentsPatternVariableViewModel(FileContentsPatternVariable variable) : base(variable)
        {
            this.variable = variable;
            Description = "Find text that matches the pattern below";
            // The elements the pattern editor offers: each a regular expression part with its name.
            PatternElements = new Dictionary<string, string>
            {
                {@"\d", "Digit"},
                {@"\d+", "Number"},
                {@"[a-zA-Z]", "Letter"},
                {@"\w+", "Word"},
                {@"\s+", "Space"},
                {@".*?", "Any text"}
            };
        }

        public Dictionary<string, string> PatternElements { get; private set; }

        public IEnumerable<string> Match
        {
            get { return variable.Match; }
            set
            {
                // Copies the sequence into a new list before notifying bindings, so the model
                // keeps no reference to the caller's collection.
                variable.Match = new List<string>(value); 
                OnPropertyChanged("Match");
            }
        }
    }
}
