/*
 * Compares the file's length in bytes with a limit built from Size and Unit. A length equal to the
 * limit matches neither expression.
 */
using FileJugglerCore.Log;

namespace FileJugglerCore.Conditions
{
    public enum FileSizeExpression
    {
        LargerThan,
        SmallerThan,
    }

    public enum FileSizeUnit
    {
        Bytes,
        Kb,
        Mb,
        Gb,
    }

    /// <summary>The file is larger or smaller than Size × Unit.</summary>
    public class FileSizeVariableCondition : VariableCondition
    {
        public FileSizeExpression ExpressionType { get; set; }
        public FileSizeUnit Unit { get; set; }
        public int Size { get; set; }

        public override ConditionResult Evaluate(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            // Each unit step shifts by 10 bits. Mb is index 2, so Size 5 gives 5 × 1,048,576 =
            // 5,242,880 bytes. The long factor keeps the product out of int overflow.
            long limit = Size * (1L << (10 * (int)Unit));
            return new ConditionResult(ExpressionType == FileSizeExpression.LargerThan
                ? fileInformation.Length > limit
                : fileInformation.Length < limit);
        }
    }
}
