using System.IO;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions
{
    public enum SortType
    {
        Month,
        Day,
        Filetype,
    }

    /// <summary>
    /// Moves the file into a subfolder of TargetDirectory named by its modified month ("2024-05"),
    /// day ("2024-05-31") or file type ("Image"). An existing file of the same name is kept and the
    /// moved file gets a number.
    /// </summary>
    public class SortInFolders : Action
    {
        public SortType SortType { get; set; }
        public string TargetDirectory { get; set; } = "";

        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            string subfolder;
            switch (SortType)
            {
                case SortType.Month:
                    subfolder = file.Modified.ToString("yyyy-MM");
                    break;
                case SortType.Day:
                    subfolder = file.Modified.ToString("yyyy-MM-dd");
                    break;
                default:
                    subfolder = FileTypeMapping.GetFileType(file.FileInfo.Extension).ToString();
                    break;
            }
            string target = Path.Combine(GetTargetFolder(file, TargetDirectory, false), subfolder, file.FileInfo.Name);
            target = MoveTo(file, target, TargetFileExistsHandling.AddNumber, logger);
            logger.Information("Sorted into {target}", target);
            return target;
        }
    }
}
