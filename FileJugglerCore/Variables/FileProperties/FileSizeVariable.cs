/*
 * Gives the file's size and its type as text. Each is tested by its own condition class rather
 * than as plain text.
 */
using System;
using FileJugglerCore.Conditions;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Log;

namespace FileJugglerCore.Variables.FileProperties
{
    /// <summary>The file size in bytes.</summary>
    public class FileSizeVariable : Variable
    {
        public override Type ConditionType => typeof(FileSizeVariableCondition);

        public override string GetValue(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            // The value is the byte count with no unit, for example "1048576" for one mebibyte.
            return Content = fileInformation.Length.ToString();
        }
    }

    /// <summary>The file's type by its extension, such as Image or Document.</summary>
    public class FileTypeVariable : Variable
    {
        public override Type ConditionType => typeof(FileTypeVariableCondition);

        public override string GetValue(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            // The type depends only on the extension. The ToString of the value returned by the
            // mapping becomes the text.
            return Content = FileTypeMapping.GetFileType(fileInformation.FileInfo.Extension).ToString();
        }
    }
}
