/*
 * Edits a wordlist variable's words as one block of multi-line text. It joins the list with CRLF
 * for display and splits edited text back into one entry per line.
 */
using System;
using System.Collections.Generic;
using FileJugglerCore.Variables.FileContents;

namespace FileJuggler.ViewModels.Variables
{
    public class FileContentsWordlistVariableViewModel : FileContentsVariableBaseViewModel
    {
        private readonly FileContentsWordlistVariable variable;

        public FileContentsWordlistVariableViewModel(FileContentsWordlistVariable variable)
            : base(variable)
        {
            this.variable = variable;

            Description = "Search file contents for words or phrases, and returns the first one found.";
        }

        public string Words
        {
            get
            {
                // Each word goes on its own line, so ["a","b"] shows as two lines.
                return string.Join("\r\n",variable.Words);
            }
            set
            {
                string newValue = value;
                // Removing CR first makes CRLF and LF input split alike: "a\r\nb" becomes "a\nb",
                // then ["a","b"]. Empty lines, including a trailing newline, become empty entries.
                // A null value throws here.
                newValue = newValue.Replace("\r","");
                variable.Words = new List<string>(newValue.Split('\n'));
                OnPropertyChanged("Words");
            }
        }
    }
}
