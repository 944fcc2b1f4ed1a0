/*
 * Exposes a custom date variable's format pattern for editing, together with the date format
 * elements the user can choose from.
 */
using System.Collections.Generic;
using FileJugglerCore.Variables.CustomDateAndTime;

namespace FileJuggler.ViewModels.Variables
{
    public class CustomDateVariableViewModel : VariableViewModel
    {
        private readonly CustomDateVariable variable;

        public CustomDateVariableViewModel(CustomDateVariable variable) : base(variable)
        {
            this.variable = variable;
            PatternElements = DateFormatPatterns.GetDateFormatPatterns();
        }

        public Dictionary<string, string> PatternElements { get; private set; }

        public IEnumerable<string> Pattern
        {
            get { return variable.FormatPattern; }
            // Assigning copies the sequence into a new list, so the model keeps no reference to
            // the caller's collection.
            set { variable.FormatPattern = new List<string>(value); }
        }
    }
}
