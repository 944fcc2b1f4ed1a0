/*
 * Moves the file into the target folder, optionally mirroring its subfolder below the watched
 * folder, through MoveTo, and returns where the file now is.
 */
using System.IO;
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions
{
    public class MoveFile : Action
    {
        public string TargetDirectory { get; set; } = "";
        public TargetFileExistsHandling TargetFileExists { get; set; }
        public bool RemoveEmptyFolder { get; set; }
        public bool MaintainSubfolderStructure { get; set; }

        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            string folder = GetTargetFolder(file, TargetDirectory, MaintainSubfolderStructure);
            string target = MoveTo(file, Path.Combine(folder, file.FileInfo.Name), TargetFileExists, logger);
            // An unchanged path means the file was skipped or was already in place. Its folder
            // then still holds it, so nothing is logged or pruned.
            if (target != file.FullName)
            {
                logger.Information("Moved to {target}", target);
                if (RemoveEmptyFolder) RemoveEmptyFolders(file, logger);
            }
            return target;
        }
    }
}
