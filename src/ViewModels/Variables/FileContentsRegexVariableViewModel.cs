/*
 * Adapts a regex file-contents variable for editing. It adds case sensitivity, capture-group usage
 * and the pattern on top of the shared regex base view model. Each setter writes to the core
 * variable first and then raises change notifications. SyntaxError has no setter and is read from
 * the variable. Setting RegularExpression also raises a notification for SyntaxError, so the error
 * display refreshes along with the pattern.
 */
using System.Collections.Generic;
using FileJugglerCore.Variables.FileContents;

namespace FileJuggler.ViewModels.Variables
{
    public class FileContentsRegexVariableViewModel : FileContentsRegexVariableBaseViewModel
    {
        private readonly FileContentsRegexVariable variable;
        public FileContentsRegexVariableViewModel(FileContentsRegexVariable variable) : base(variable)
        {
            this.variable = variable;
        }

        /// <summary>
        /// Lists every RegexCaptureGroupUsage value with its description, for the view to offer as
        /// choices bound against CaptureGroupUsage.
        /// </summary>
        public IEnumerable<EnumValueDescription> CaptureGroupUsageOptions
        {
            get
            {
                return EnumHelper.GetAllValuesAndDescription<RegexCaptureGroupUsage>();
            }
        }

        public bool IgnoreCase
        {
            get { return variable.IgnoreCase; }
            set
            {
                variable.IgnoreCase = value;
                OnPropertyChanged("IgnoreCase");
            }
        }

        public RegexCaptureGroupUsage CaptureGroupUsage
        {
            get { return variable.CaptureGroupUsage; }
            set
            {
                variable.CaptureGroupUsage = value;
                OnPropertyChanged("CaptureGroupUsage");
            }
        }

        public string SyntaxError
        {
            get { return variable.SyntaxError; }
        }

        public string RegularExpression
        {
            get { return variable.RegularExpression; }
            set
            {
                variable.RegularExpression = value;
                OnPropertyChanged("RegularExpression");
                // SyntaxError has no setter of its own, so this notification is the only way views
                // learn it may have changed with the new pattern.
                OnPropertyChanged("SyntaxError");
            }
        }
    }
}
