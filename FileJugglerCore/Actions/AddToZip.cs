using System.IO;
using System.IO.Compression;
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions
{
    /// <summary>
    /// Adds the file to the zip archive TargetZipFile (created when missing). With
    /// MaintainSubfolderStructure the entry keeps its folder below the watched folder. TargetFileExists
    /// decides what happens when the archive already holds an entry of that name.
    /// </summary>
    public class AddToZip : Action
    {
        public string TargetZipFile { get; set; } = "";
        public bool MaintainSubfolderStructure { get; set; }
        public TargetFileExistsHandling TargetFileExists { get; set; }

        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            string zipPath = file.ReplaceVariables(TargetZipFile);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(zipPath)));

            string entryName = Path.Combine(GetSubfolder(file, MaintainSubfolderStructure), file.FileInfo.Name).Replace('\\', '/');

            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Update))
            {
                var existing = archive.GetEntry(entryName);
                if (existing != null)
                {
                    if (TargetFileExists == TargetFileExistsHandling.Skip)
                    {
                        logger.Information("{entry} is already in {target}, file skipped", entryName, zipPath);
                        return file.FullName;
                    }
                    if (TargetFileExists == TargetFileExistsHandling.Overwrite)
                    {
                        existing.Delete();
                    }
                    else
                    {
                        entryName = GetFreeFileName(entryName, name => archive.GetEntry(name) != null);
                    }
                }
                archive.CreateEntryFromFile(file.FullName, entryName);
            }
            logger.Information("Added to zip file {target}", zipPath);
            return file.FullName;
        }
    }
}
