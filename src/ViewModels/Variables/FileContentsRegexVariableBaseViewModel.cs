/*
 * Presents a regex-based file-contents variable to the view by forwarding its properties and
 * ExtractFromText to the wrapped core object. Only Occurrence is writable, and it raises a change
 * notification. Content and PreviewPosition are read straight from the variable, and
 * ExtractFromText raises no notification of its own.
 */
using FileJugglerCore.Variables;
using FileJugglerCore.Variables.FileContents;

namespace FileJuggler.ViewModels.Variables
{
    public class FileContentsRegexVariableBaseViewModel : VariableViewModel
    {
        /// <summary>
        /// Same instance the base constructor receives, kept with its specific type so the regex
        /// members can be reached without casts.
        /// </summary>
        private FileContentsRegexVariableBase fileContentsRegexBaseVariable;

        public FileContentsRegexVariableBaseViewModel(FileContentsRegexVariableBase variable)
            : base(variable)
        {
            fileContentsRegexBaseVariable = variable;
        }

        public ContentOccurrence Occurrence
        {
            get
            {
                return fileContentsRegexBaseVariable.Occurrence;
            }
            set
            {
                fileContentsRegexBaseVariable.Occurrence = value;
                // Raised after the write, so bound views read the stored value.
                OnPropertyChanged("Occurrence");
            }
        }

        public string Content
        {
            get
            {
                return fileContentsRegexBaseVariable.Content;
            }
        }

        public FileContentsPreviewPosition PreviewPosition
        {
            get
            {
                return fileContentsRegexBaseVariable.PreviewPosition;
            }
        }

        public void ExtractFromText(string text)
        {
            fileContentsRegexBaseVariable.ExtractFromText(text);
        }
    }
}
