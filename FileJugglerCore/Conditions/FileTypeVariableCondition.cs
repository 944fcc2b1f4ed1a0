/*
 * Maps the file's extension to a file type and tests it against the selected type, which is
 * Document for a new condition.
 */
using FileJugglerCore.FileSystem;
using FileJugglerCore.Log;

namespace FileJugglerCore.Conditions
{
    public enum FileTypeExpressions
    {
        TypeIs,
        TypeIsNot,
    }

    /// <summary>The file's type (by extension) is, or is not, FileTypeSelected.</summary>
    public class FileTypeVariableCondition : VariableCondition
    {
        public FileTypeExpressions FileTypeExpression { get; set; }
        public FileTypes FileTypeSelected { get; set; } = FileTypes.Document;

        public override ConditionResult Evaluate(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            bool isType = FileTypeMapping.GetFileType(fileInformation.FileInfo.Extension) == FileTypeSelected;
            // Every value other than TypeIs is treated as the negated test.
            return new ConditionResult(FileTypeExpression == FileTypeExpressions.TypeIs ? isType : !isType);
        }
    }
}
