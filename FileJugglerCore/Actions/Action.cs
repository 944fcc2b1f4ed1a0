using System;
using System.IO;
using System.Linq;
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions
{
    /// <summary>
    /// One step a rule applies to a file. Run returns the path later actions act on: the file's new
    /// path after a move or rename, the copy's path when a copy is followed, or null when the file is
    /// gone. Failures throw; the rule logs them and stops the file's remaining actions.
    /// </summary>
    public abstract class Action : ICloneable
    {
        public abstract string Run(RuleFileInformation file, IFileJugglerLogger logger);

        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>The target folder with variables replaced, plus the file's subfolder below its watched folder when asked.</summary>
        protected static string GetTargetFolder(RuleFileInformation file, string targetDirectory, bool maintainSubfolderStructure)
        {
            string folder = file.ReplaceVariables(targetDirectory);
            if (string.IsNullOrWhiteSpace(folder)) throw new ActionConfigurationException("No target folder is set");
            return Path.Combine(folder, GetSubfolder(file, maintainSubfolderStructure));
        }

        /// <summary>
        /// The path of the file's folder below the watched folder when the subfolder structure is kept; "" when it is
        /// not kept, the file was not found in a watched folder, or it is in the watched folder itself.
        /// </summary>
        protected static string GetSubfolder(RuleFileInformation file, bool maintainSubfolderStructure)
        {
            if (!maintainSubfolderStructure || string.IsNullOrEmpty(file.WatchDirectoryPath)) return "";
            string basePath = Path.GetFullPath(file.WatchDirectoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullFolder = Path.GetFullPath(file.FileInfo.DirectoryName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (fullFolder.Length > basePath.Length && fullFolder.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                return fullFolder.Substring(basePath.Length + 1);
            }
            return "";
        }

        /// <summary>
        /// Decides the path to write to when the target may exist: the target itself (Overwrite deletes
        /// the existing file), a numbered free name (AddNumber), or null to leave the file (Skip).
        /// The source's own path is free for a move or rename; for a copy it is an existing target,
        /// which Overwrite leaves as it is.
        /// </summary>
        protected static string ResolveTarget(string target, TargetFileExistsHandling handling, string sourcePath, IFileJugglerLogger logger, bool copy = false)
        {
            bool isSource = string.Equals(Path.GetFullPath(target), Path.GetFullPath(sourcePath), StringComparison.OrdinalIgnoreCase);
            if (!File.Exists(target) || isSource && !copy)
            {
                return target;
            }
            switch (handling)
            {
                case TargetFileExistsHandling.Overwrite:
                    if (isSource) return null;
                    File.Delete(target);
                    return target;
                case TargetFileExistsHandling.Skip:
                    logger.Information("Target file {target} exists, file skipped", target);
                    return null;
                default:
                    return GetFreeFileName(target, File.Exists);
            }
        }

        /// <summary>"name.ext" becomes "name (2).ext", "name (3).ext" ... until the name is not taken.</summary>
        protected static string GetFreeFileName(string path, Func<string, bool> taken)
        {
            string extension = Path.GetExtension(path);
            string name = path.Substring(0, path.Length - extension.Length);
            for (int i = 2; ; i++)
            {
                string candidate = name + " (" + i + ")" + extension;
                if (!taken(candidate)) return candidate;
            }
        }

        /// <summary>Moves the file to target (creating its folder) and returns the new path, or the old path when skipped.</summary>
        protected static string MoveTo(RuleFileInformation file, string target, TargetFileExistsHandling handling, IFileJugglerLogger logger)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            string resolved = ResolveTarget(target, handling, file.FullName, logger);
            if (resolved == null) return file.FullName;
            if (!string.Equals(resolved, file.FullName, StringComparison.Ordinal))
            {
                File.Move(file.FullName, resolved);
            }
            return resolved;
        }

        /// <summary>Removes the file's folder, and its parents below the watched folder, while they are empty.</summary>
        protected static void RemoveEmptyFolders(RuleFileInformation file, IFileJugglerLogger logger)
        {
            var folder = file.FileInfo.Directory;
            string watched = string.IsNullOrEmpty(file.WatchDirectoryPath) ? null
                : Path.GetFullPath(file.WatchDirectoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            while (folder != null && folder.Exists && !folder.EnumerateFileSystemInfos().Any()
                   && !string.Equals(folder.FullName.TrimEnd(Path.DirectorySeparatorChar), watched, StringComparison.OrdinalIgnoreCase))
            {
                folder.Delete();
                logger.Information("Removed empty folder {folder}", folder.FullName);
                if (watched == null) break;
                folder = folder.Parent;
            }
        }
    }

    /// <summary>An action can't run for want of its setting; the rule reports it as a configuration error.</summary>
    public class ActionConfigurationException : InvalidOperationException
    {
        public ActionConfigurationException(string message) : base(message)
        {
        }
    }

    public enum TargetFileExistsHandling
    {
        [System.ComponentModel.Description("Overwrite the existing file")]
        Overwrite,
        [System.ComponentModel.Description("Add a number to the file name")]
        AddNumber,
        [System.ComponentModel.Description("Skip the file")]
        Skip,
    }
}
