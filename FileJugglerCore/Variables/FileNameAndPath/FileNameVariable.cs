/*
 * Gives the file's name without its extension, taken from the full path, and the extension without
 * its dot, taken from FileInfo. Both are stored in Content and tested as text.
 */
using System;
using System.IO;
using FileJugglerCore.Conditions;
using FileJugglerCore.Log;

namespace FileJugglerCore.Variables.FileNameAndPath
{
    /// <summary>The file name without its extension.</summary>
    public class FileNameVariable : Variable
    {
        public override Type ConditionType => typeof(TextVariableCondition);

        public override string GetValue(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            return Content = Path.GetFileNameWithoutExtension(fileInformation.FullName);
        }
    }

    /// <summary>The file extension without the dot.</summary>
    public class FileExtensionVariable : Variable
    {
        public override Type ConditionType => typeof(TextVariableCondition);

        public override string GetValue(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            // For "report.tar.gz" the value is "gz". A file with no extension gives empty text.
            return Content = fileInformation.FileInfo.Extension.TrimStart('.');
        }
    }
}
