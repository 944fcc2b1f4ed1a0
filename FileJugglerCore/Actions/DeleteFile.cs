/*
 * Deletes the file, optionally prunes emptied folders up to the watched folder, and returns null
 * to mark the file as gone.
 */
using System.IO;
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions
{
    public class DeleteFile : Action
    {
        public bool RemoveEmptyFolder { get; set; }

        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            File.Delete(file.FullName);
            logger.Information("Deleted {file}", file.FullName);
            if (RemoveEmptyFolder) RemoveEmptyFolders(file, logger);
            return null;
        }
    }
}
