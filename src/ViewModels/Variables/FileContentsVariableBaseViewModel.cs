/*
 * Common base of the file-contents variables edited in FileContentsVariableBaseWindow (date,
 * dictionary, pattern and word list), which all search the file's contents like the regular
 * expression variable.
 */
using FileJugglerCore.Variables.FileContents;

namespace FileJuggler.ViewModels.Variables
{
    public class FileContentsVariableBaseViewModel : FileContentsRegexVariableBaseViewModel
    {
        public FileContentsVariableBaseViewModel(FileContentsRegexVariableBase variable) : base(variable)
        {
        }
    }
}
