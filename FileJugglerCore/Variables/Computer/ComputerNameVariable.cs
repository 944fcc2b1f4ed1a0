/*
 * Gives the name of the computer the program runs on, stores it in Content and is tested as text.
 */
using System;
using FileJugglerCore.Conditions;
using FileJugglerCore.Log;

namespace FileJugglerCore.Variables.Computer
{
    public class ComputerNameVariable : Variable
    {
        public override Type ConditionType => typeof(TextVariableCondition);

        public override string GetValue(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            return Content = Environment.MachineName;
        }
    }
}
