/*
 * Copies the file into the target folder after settling any name clash, then hands later actions
 * either the copy's path or the original's.
 */
using System.IO;
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions
{
    /// <summary>Copies the file into TargetDirectory; with FollowTargetFile later actions act on the copy.</summary>
    public class CopyFile : Action
    {
        public string TargetDirectory { get; set; } = "";
        public TargetFileExistsHandling TargetFileExists { get; set; }
        public bool MaintainSubfolderStructure { get; set; }
        public bool FollowTargetFile { get; set; }

        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            string folder = GetTargetFolder(file, TargetDirectory, MaintainSubfolderStructure);
            Directory.CreateDirectory(folder);
            // Passing copy=true makes the source's own path count as an existing target. A null
            // result (Skip, or Overwrite meeting the source itself) returns the original path
            // without copying.
            string target = ResolveTarget(Path.Combine(folder, file.FileInfo.Name), TargetFileExists, file.FullName, logger, true);
            if (target == null) return file.FullName;
            File.Copy(file.FullName, target, true);
            logger.Information("Copied to {target}", target);
            return FollowTargetFile ? target : file.FullName;
        }
    }
}
