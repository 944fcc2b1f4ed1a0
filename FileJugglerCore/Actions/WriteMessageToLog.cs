/*
 * Logs Message, with variables filled in, as a template argument so that braces in its text aren't
 * read as placeholders.
 */
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions
{
    public class WriteMessageToLog : Action
    {
        public string Message { get; set; }

        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            logger.Information("{message}", file.ReplaceVariables(Message));
            return file.FullName;
        }
    }
}
