/*
 * Checks that text, file size, file type and list conditions decide correctly for real files made
 * in the watched folder. Each test builds a condition and passes it with a file to Matches.
 * Matches adds the condition to a rule through the base class's MakeRule and evaluates the rule's
 * whole condition against a RuleFileInformation for that file. So every tested condition is judged
 * inside the rule's default condition list, as it would be when a rule runs.
 */
using System.IO;
using FileJugglerCore.Conditions;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Variables;
using FileJugglerCore.Variables.CustomDateAndTime;
using Xunit;

namespace FileJugglerCore.Tests
{
    public class ConditionTests : EngineTestBase
    {
        /// <summary>Evaluates the rule's condition on the file the way the file list does.</summary>
        private bool Matches(Condition condition, string file)
        {
            // MakeRule puts the condition inside the rule's default condition list, so the result
            // also passes through that list's logic.
            var rule = MakeRule(condition);
            // The variables the rule refers to are handed to the file information, so conditions
            // that compare against another variable or a token can look up its value for this
            // file.
            var info = new RuleFileInformation(new FileInfo(file), Controller.GetUsedVariables(rule), Controller.Logger);
            // Evaluate gives something with a Result, which is read here so the test gets a plain
            // bool.
            return rule.Condition.Evaluate(info, Controller.Logger).Result;
        }

        /// <summary>
        /// The file name value is "Invoice-2024", without ".pdf": the Is case matches exactly that
        /// text. IsNot with "invoice-2024" gives false, so Is and IsNot ignore case. The regex case
        /// starts with a lower-case "inv" yet matches the name "Invoice-2024", and its "$" comes
        /// right after the four digits, so regular expressions are also matched without regard to
        /// case and only against the name without its extension.
        /// </summary>
        [Theory]
        [InlineData(TextSearchExpressionType.CaseInsensitiveContainsString, "VOICE", true)]
        [InlineData(TextSearchExpressionType.CaseInsensitiveContainsString, "bill", false)]
        [InlineData(TextSearchExpressionType.DoesNotContain, "bill", true)]
        [InlineData(TextSearchExpressionType.Is, "Invoice-2024", true)]
        [InlineData(TextSearchExpressionType.Is, "Invoice", false)]
        [InlineData(TextSearchExpressionType.IsNot, "invoice-2024", false)]
        [InlineData(TextSearchExpressionType.RegularExpression, @"^inv\w+-\d{4}$", true)]
        [InlineData(TextSearchExpressionType.RegularExpression, @"^\d", false)]
        public void TextConditionOnFileName(TextSearchExpressionType expression, string text, bool expected)
        {
            var condition = new TextVariableCondition { VariableId = PredefinedVariables.FileNameId, ExpressionType = expression, SearchText = text };
            Assert.Equal(expected, Matches(condition, MakeFile("Invoice-2024.pdf")));
        }

        [Fact]
        public void TextConditionSearchesForTokensAndVariableValues()
        {
            // In "report.report" the name and the extension are both "report", so a test for
            // equality between them holds. This shows that the extension value carries no leading
            // dot.
            string file = MakeFile("report.report");
            // Search text holding the extension variable's token: "file name is the extension".
            var byToken = new TextVariableCondition { VariableId = PredefinedVariables.FileNameId, ExpressionType = TextSearchExpressionType.Is, SearchText = Token(PredefinedVariables.FileExtensionId) };
            Assert.True(Matches(byToken, file));
            // The extension is compared with the value of the file name variable rather than with
            // fixed text. For "report.txt" the values are "txt" and "report", which differ.
            var byVariable = new TextVariableCondition
            {
                VariableId = PredefinedVariables.FileExtensionId,
                ExpressionType = TextSearchExpressionType.Is,
                SearchType = TextSearchType.VariableValue,
                SearchVariableId = PredefinedVariables.FileNameId,
            };
            Assert.True(Matches(byVariable, file));
            Assert.False(Matches(byVariable, MakeFile("report.txt")));
            // A search variable without a value (no extension) matches nothing, though any text contains "".
            var byEmptyVariable = new TextVariableCondition
            {
                VariableId = PredefinedVariables.FileNameId,
                SearchType = TextSearchType.VariableValue,
                SearchVariableId = PredefinedVariables.FileExtensionId,
            };
            Assert.False(Matches(byEmptyVariable, MakeFile("noextension")));
        }

        /// <summary>
        /// The file holds 1500 bytes. One kilobyte is below that and two are above it, whatever the
        /// kilobyte size is. SmallerThan 1500 bytes is false, so a size equal to the limit is not
        /// smaller.
        /// </summary>
        [Theory]
        [InlineData(FileSizeExpression.LargerThan, FileSizeUnit.Kb, 1, true)]
        [InlineData(FileSizeExpression.LargerThan, FileSizeUnit.Kb, 2, false)]
        [InlineData(FileSizeExpression.SmallerThan, FileSizeUnit.Bytes, 1500, false)]
        [InlineData(FileSizeExpression.SmallerThan, FileSizeUnit.Mb, 1, true)]
        public void FileSizeCondition(FileSizeExpression expression, FileSizeUnit unit, int size, bool expected)
        {
            var condition = new FileSizeVariableCondition { VariableId = PredefinedVariables.FileSizeId, ExpressionType = expression, Unit = unit, Size = size };
            // WriteAllText writes UTF-8 without a byte order mark, so 1500 'x' characters make
            // exactly 1500 bytes.
            Assert.Equal(expected, Matches(condition, MakeFile("big.bin", new string('x', 1500))));
        }

        /// <summary>
        /// The type comes from the extension, and ".JPG" counts as an image just like ".jpg".
        /// </summary>
        [Theory]
        [InlineData("photo.JPG", FileTypeExpressions.TypeIs, FileTypes.Image, true)]
        [InlineData("photo.jpg", FileTypeExpressions.TypeIsNot, FileTypes.Image, false)]
        [InlineData("notes.docx", FileTypeExpressions.TypeIs, FileTypes.Image, false)]
        [InlineData("song.mp3", FileTypeExpressions.TypeIsNot, FileTypes.Video, true)]
        public void FileTypeCondition(string name, FileTypeExpressions expression, FileTypes type, bool expected)
        {
            var condition = new FileTypeVariableCondition { VariableId = PredefinedVariables.FileTypeId, FileTypeExpression = expression, FileTypeSelected = type };
            Assert.Equal(expected, Matches(condition, MakeFile(name)));
        }

        /// <summary>
        /// The name value excludes ".txt", so only the part before the dot is searched. "a-b" holds
        /// both letters, so All matches. "a" lacks "b", so All fails while Any still matches. "c"
        /// holds neither letter, so Any fails.
        /// </summary>
        [Theory]
        [InlineData(false, "a-b.txt", true)]
        [InlineData(false, "a.txt", false)]
        [InlineData(true, "a.txt", true)]
        [InlineData(true, "c.txt", false)]
        public void ConditionLists(bool any, string name, bool expected)
        {
            ConditionList list = any ? new ConditionListAny() : (ConditionList)new ConditionListAll();
            list.Conditions.Add(NameContains("a"));
            list.Conditions.Add(NameContains("b"));
            Assert.Equal(expected, Matches(list, MakeFile(name)));
        }

        [Fact]
        public void EmptyConditionListMatchesNothing()
        {
            // An empty list is false for Any and for All alike. All does not become true just
            // because it has no conditions.
            Assert.False(Matches(new ConditionListAny(), MakeFile("a.txt")));
            Assert.False(Matches(new ConditionListAll(), MakeFile("b.txt")));
        }

        [Fact]
        public void CustomDateVariableFormatsPatternWithEscapedLiterals()
        {
            // The template is the first ModifiedCustomDateVariable among the controller's
            // variables. Its clone gets a new id and becomes a user variable, as the variable
            // editor does.
            var template = (CustomDateVariable)VariableOf<ModifiedCustomDateVariable>();
            var variable = (CustomDateVariable)template.Clone();
            variable.Id = System.Guid.NewGuid();
            variable.Type = VariableType.User;
            // The middle piece is escaped with Regex.Escape and comes out as the literal " (week)
            // ". The other pieces are date formats, so a modified date in July 2023 gives "2023
            // (week) 07".
            variable.FormatPattern = new System.Collections.Generic.List<string> { "yyyy", System.Text.RegularExpressions.Regex.Escape(" (week) "), "MM" };
            Controller.Variables.Add(variable);
            string file = MakeFile("dated.txt");
            File.SetLastWriteTime(file, new System.DateTime(2023, 7, 9));
            var condition = new TextVariableCondition { VariableId = variable.Id, ExpressionType = TextSearchExpressionType.Is, SearchText = "2023 (week) 07" };
            Assert.True(Matches(condition, file));
            // Changing the clone's type left the template's type as it was.
            Assert.Equal(VariableType.UserCreatable, template.Type);
        }
    }
}
