/*
 * Renames the file within its folder, keeping its extension. TargetFileExists settles a clash, and
 * the resulting path is returned.
 */
using System.IO;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions
{
    /// <summary>Renames the file to To (with variables); the extension is kept.</summary>
    public class RenameFile : Action
    {
        public string To { get; set; }
        public TargetFileExistsHandling TargetFileExists { get; set; }

        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            // Illegal characters are stripped before trimming, so a resolved name made only of
            // such characters or spaces ends up empty.
            string name = PathHelper.RemoveIllegalCharactersFromFileName(file.ReplaceVariables(To)).Trim();
            if (name.Length == 0)
            {
                logger.Warning("New name is empty, file not renamed");
                return file.FullName;
            }
            // Example: To "Invoice" on "scan.pdf" targets "Invoice.pdf" in the same folder.
            string target = MoveTo(file, Path.Combine(file.FileInfo.DirectoryName, name + file.FileInfo.Extension), TargetFileExists, logger);
            if (target != file.FullName) logger.Information("Renamed to {target}", target);
            return target;
        }
    }
}
