/*
 * Gives the file a new extension in its own folder through MoveTo with AddNumber, so a taken name
 * gets a number, and returns the resulting path for later actions.
 */
using System.IO;
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions
{
    public class ChangeExtension : Action
    {
        /// <summary>The new extension without the dot; empty removes the extension.</summary>
        public string Extension { get; set; } = "";

        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            // Example: " .JPG" becomes "JPG". Only the last extension is replaced, so "a.tar.gz"
            // turns into "a.tar.JPG".
            string extension = file.ReplaceVariables(Extension)?.Trim().TrimStart('.') ?? "";
            string name = Path.GetFileNameWithoutExtension(file.FullName) + (extension.Length > 0 ? "." + extension : "");
            string target = MoveTo(file, Path.Combine(file.FileInfo.DirectoryName, name), TargetFileExistsHandling.AddNumber, logger);
            if (target != file.FullName) logger.Information("Changed extension: {target}", target);
            return target;
        }
    }
}
