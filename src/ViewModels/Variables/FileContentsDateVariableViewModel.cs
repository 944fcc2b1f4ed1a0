/*
 * Edits a variable that finds a date in file contents. It exposes the format pattern, the
 * available pattern elements and the expected order of day, month and year as a list index.
 */
using System.Collections.Generic;
using System.Linq;
using FileJugglerCore.Variables.FileContents;

namespace FileJuggler.ViewModels.Variables
{
    public class FileContentsDateVariableViewModel : FileContentsVariableBaseViewModel
    {
        private readonly List<string> InputDateOrderValues;
        private readonly FileContentsDateVariable dateVariable;

        public FileContentsDateVariableViewModel(FileContentsDateVariable variable) : base(variable)
        {
            Description = "Find date that matches the pattern below";

            dateVariable = variable;
            DateFormatPatternElements = DateFormatPatterns.GetDateFormatPatterns();

            // Index 0 is null, meaning no order is set; for example, index 3 selects "mdy".
            InputDateOrderValues = new string[] {null, "dmy", "dym", "mdy", "myd", "ymd", "ydm"}.ToList();
        }

        public Dictionary<string, string> DateFormatPatternElements { get; protected set; }


        public int InputDateOrderIndex
        {
            get
            {
                // Returns -1 when the model holds a value that is not in the list.
                return InputDateOrderValues.IndexOf(dateVariable.InputDateOrder);
            }
            set
            {
                // For example, 5 stores "ymd"; values outside 0 to 6 make the list indexer throw
                // ArgumentOutOfRangeException.
                dateVariable.InputDateOrder = InputDateOrderValues[value];
                OnPropertyChanged("InputDateOrderIndex");
            }
        }

        public IEnumerable<string> FormatPattern
        {
            get
            {
                return dateVariable.FormatPattern;
            }
            set
            {
                dateVariable.FormatPattern = new List<string>(value);
                OnPropertyChanged("FormatPattern");
            }
        }
    }
}
