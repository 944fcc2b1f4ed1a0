/*
 * Tests one variable's text against a search string, using one of five comparisons. The search
 * string comes from SearchText with variables filled in, or from another variable's value. A null
 * value counts as empty text.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using FileJugglerCore.Log;

namespace FileJugglerCore.Conditions
{
    public enum TextSearchExpressionType
    {
        [Description("contains")]
        CaseInsensitiveContainsString,
        [Description("does not contain")]
        DoesNotContain,
        [Description("is")]
        Is,
        [Description("is not")]
        IsNot,
        [Description("matches regular expression")]
        RegularExpression,
    }

    public enum TextSearchType
    {
        Text,
        VariableValue,
    }

    /// <summary>
    /// Tests the text of a variable against SearchText (which may hold variable tokens) or the value
    /// of the variable SearchVariableId. Comparisons ignore case.
    /// </summary>
    public class TextVariableCondition : VariableCondition
    {
        public TextSearchExpressionType ExpressionType { get; set; }
        public string SearchText { get; set; } = "";
        public TextSearchType SearchType { get; set; }
        public Guid SearchVariableId { get; set; }

        public override ConditionResult Evaluate(RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            string value = fileInformation.GetValue(VariableId) ?? "";
            // For a regular expression the pattern always comes from SearchText, even when
            // SearchType is VariableValue. The empty check below still applies then, so an empty
            // pattern matches nothing.
            string search = (SearchType == TextSearchType.VariableValue && ExpressionType != TextSearchExpressionType.RegularExpression
                ? fileInformation.GetValue(SearchVariableId)
                : fileInformation.ReplaceVariables(SearchText)) ?? "";
            if (SearchType == TextSearchType.VariableValue && search.Length == 0)
            {
                // A search variable that found nothing (say, no match in the file's contents) matches no file.
                return new ConditionResult(false);
            }

            bool result;
            switch (ExpressionType)
            {
                case TextSearchExpressionType.Is:
                    result = string.Equals(value, search, StringComparison.OrdinalIgnoreCase);
                    break;
                case TextSearchExpressionType.IsNot:
                    result = !string.Equals(value, search, StringComparison.OrdinalIgnoreCase);
                    break;
                case TextSearchExpressionType.DoesNotContain:
                    // An empty search string is found at index 0 in any value. With Text search,
                    // an empty SearchText therefore fails every file here and passes every file
                    // under the default contains case.
                    result = value.IndexOf(search, StringComparison.OrdinalIgnoreCase) < 0;
                    break;
                case TextSearchExpressionType.RegularExpression:
                    try
                    {
                        // The pattern is parsed on each call. A malformed pattern is logged, when
                        // a logger is given, and counts as no match instead of throwing out of the
                        // rule.
                        result = Regex.IsMatch(value, search, RegexOptions.IgnoreCase);
                    }
                    catch (ArgumentException ex)
                    {
                        logger?.Error(ex, "Invalid regular expression {expression}", search);
                        result = false;
                    }
                    break;
                default:
                    result = value.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
                    break;
            }
            return new ConditionResult(result);
        }
    }
}
