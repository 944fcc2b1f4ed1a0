/*
 * Tests the five kinds of file-contents variables against text read from .txt, .pdf and .docx
 * files that MakeDocument builds from the same lines. GetValue reads a file and gives "" when
 * nothing is found. ExtractFromText works on text directly and leaves Content null in that case.
 * The tests also check the regex options and preview positions, syntax errors, dates found without
 * a pattern, unreadable files, clones, and a user variable used both in a condition and in a
 * rename.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FileJugglerCore;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;
using FileJugglerCore.FileContentReading;
using FileJugglerCore.Variables;
using FileJugglerCore.Variables.FileContents;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace FileJugglerCore.Tests
{
    public class FileContentsVariablesTests : EngineTestBase
    {
        /// <summary>
        /// Joined with "\n", the second line starts at offset 17 and the third at 54: 16 + 1 + 36 +
        /// 1. The regex tests below depend on these offsets.
        /// </summary>
        private static readonly string[] Lines =
        {
            "Invoice no. 4711",
            "Date: 03.11.2024 Customer: ACME Corp",
            "Invoice no. 4712 due 2024-12-01"
        };

        public FileContentsVariablesTests()
        {
            // Fixes the culture so that date handling does not depend on the machine's settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private FileInfo MakeDocument(string extension, string[] lines)
        {
            string path = Path.Combine(Watched, Guid.NewGuid() + "." + extension);
            switch (extension)
            {
                case "pdf":
                    var builder = new PdfDocumentBuilder();
                    var font = builder.AddStandard14Font(Standard14Font.Helvetica);
                    var page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Each line is placed 20 points below the one before, so the lines read
                        // back in order.
                        page.AddText(lines[i], 12, new PdfPoint(25, 700 - 20 * i), font);
                    }

                    File.WriteAllBytes(path, builder.Build());
                    break;
                case "docx":
                    using (var document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
                    {
                        document.AddMainDocumentPart().Document =
                            new Document(new Body(lines.Select(l => new Paragraph(new Run(new Text(l))))));
                    }

                    break;
                default:
                    File.WriteAllLines(path, lines);
                    break;
            }

            return new FileInfo(path);
        }

        private static string ValueFor(Variable variable, FileInfo file)
        {
            // Passes no used variables and no logger, since these variables need only the file.
            return variable.GetValue(new RuleFileInformation(file, null, null), null);
        }

        private static IEnumerable<(Variable Variable, string Expected)> AllFive()
        {
            yield return (new FileContentsRegexVariable { RegularExpression = @"invoice no\. (\d+)", IgnoreCase = true, CaptureGroupUsage = RegexCaptureGroupUsage.FirstCaptureGroup }, "4711");
            // The empty word is passed over. "acme corp " is found in "ACME Corp" and comes back
            // as "acme corp", in the list's own case and without the trailing space.
            yield return (new FileContentsWordlistVariable { Words = new List<string> { "Globex", "", "acme corp " } }, "acme corp");
            yield return (new FileContentsDictionaryVariable { Dictionary = { new VariableDictionaryItem { Find = "Globex", Return = "G" }, new VariableDictionaryItem { Find = "acme", Return = "Acme Inc" } } }, "Acme Inc");
            // The escaped first piece matches itself literally and the second takes the following
            // word, giving "Customer: ACME".
            yield return (new FileContentsPatternVariable { Match = new List<string> { Regex.Escape("Customer: "), @"\w+" } }, "Customer: ACME");
            yield return (new FileContentsDateVariable { FormatPattern = new List<string> { "dd", Regex.Escape("."), "MM", Regex.Escape("."), "yyyy" } }, "03.11.2024");
        }

        [Fact]
        public async System.Threading.Tasks.Task UserVariableFromTemplateIsSearchVariableAndActionText()
        {
            // As the variable editor makes a variable from a template
            var template = Controller.Variables.OfType<FileContentsRegexVariable>().Single(v => v.Type == VariableType.UserCreatable);
            var variable = (FileContentsRegexVariable)template.Clone();
            variable.Id = Guid.NewGuid();
            variable.Type = VariableType.User;
            variable.Title = "Invoice number";
            variable.RegularExpression = @"Invoice no\. (\d+)";
            variable.CaptureGroupUsage = RegexCaptureGroupUsage.FirstCaptureGroup;
            Controller.Variables.Add(variable);
            // Setting the expression on the clone left the template without one.
            Assert.Null(template.RegularExpression);

            // Files whose name holds the invoice number found in their contents are renamed by it
            MakeRule(
                new TextVariableCondition
                {
                    VariableId = PredefinedVariables.FileNameId,
                    ExpressionType = TextSearchExpressionType.CaseInsensitiveContainsString,
                    SearchType = TextSearchType.VariableValue,
                    SearchVariableId = variable.Id
                },
                new RenameFile { To = "Invoice " + Token(variable.Id) });
            Controller.SaveConfiguration();

            FileInfo file = MakeDocument("pdf", Lines);
            string matching = Path.Combine(Watched, "scan 4711.pdf");
            string other = Path.Combine(Watched, "scan 9999.pdf");
            file.CopyTo(matching);
            // Both files hold "Invoice no. 4711". Only "scan 4711" contains it in its name, so
            // only that file is renamed, keeping its ".pdf".
            file.MoveTo(other);

            // The rule is run through a fresh controller, so it and the user variable come from
            // the saved configuration.
            await new Controller().Rules.Single().RunOnce(new[] { matching, other });

            Assert.True(File.Exists(Path.Combine(Watched, "Invoice 4711.pdf")));
            Assert.True(File.Exists(other));
        }

        [Theory]
        [InlineData("txt")]
        [InlineData("pdf")]
        [InlineData("docx")]
        public void EachVariableFindsItsValueInTheFile(string extension)
        {
            FileInfo file = MakeDocument(extension, Lines);
            FileInfo empty = MakeDocument(extension, new[] { "Nothing of interest here" });

            foreach (var (variable, expected) in AllFive())
            {
                Assert.Equal(expected, ValueFor(variable, file));
                Assert.Equal(expected, variable.Content);

                // A file without a match gives "" from GetValue for each of the five variables.
                Assert.Equal("", ValueFor(variable, empty));
            }
        }

        /// <summary>
        /// First finds "Invoice no. 4711" at offset 0, with its group "4711" 12 characters in. Last
        /// finds the third line at 54, with its group at 54 + 12 = 66. Both matches are 16
        /// characters long and both groups 4. With the whole match chosen there is no capture
        /// position.
        /// </summary>
        [Theory]
        [InlineData(ContentOccurrence.First, RegexCaptureGroupUsage.WholeMatch, "Invoice no. 4711", 0, null)]
        [InlineData(ContentOccurrence.First, RegexCaptureGroupUsage.FirstCaptureGroup, "4711", 0, 12)]
        [InlineData(ContentOccurrence.Last, RegexCaptureGroupUsage.WholeMatch, "Invoice no. 4712", 54, null)]
        [InlineData(ContentOccurrence.Last, RegexCaptureGroupUsage.FirstCaptureGroup, "4712", 54, 66)]
        public void OccurrenceAndCaptureGroupChooseTheValueAndPreviewPosition(
            ContentOccurrence occurrence, RegexCaptureGroupUsage usage, string expected, int matchIndex, int? captureIndex)
        {
            var variable = new FileContentsRegexVariable
            {
                RegularExpression = @"Invoice no\. (\d+)",
                Occurrence = occurrence,
                CaptureGroupUsage = usage
            };

            variable.ExtractFromText(string.Join("\n", Lines));

            Assert.Equal(expected, variable.Content);
            Assert.Equal(matchIndex, variable.PreviewPosition.MatchIndex);
            Assert.Equal(16, variable.PreviewPosition.MatchLength);
            Assert.Equal(captureIndex, variable.PreviewPosition.CaptureIndex);
            Assert.Equal(captureIndex == null ? (int?)null : 4, variable.PreviewPosition.CaptureLength);
        }

        [Fact]
        public void RegexIsCaseSensitiveUnlessIgnoreCase()
        {
            // Without IgnoreCase, "acme" misses "ACME" and Content stays null. With it, Content
            // holds the text as written in the input.
            var variable = new FileContentsRegexVariable { RegularExpression = "acme" };
            variable.ExtractFromText(Lines[1]);
            Assert.Null(variable.Content);

            variable.IgnoreCase = true;
            variable.ExtractFromText(Lines[1]);
            Assert.Equal("ACME", variable.Content);
        }

        [Fact]
        public void RegexSyntaxErrorIsReportedAndFindsNothing()
        {
            // The unbalanced parenthesis sets SyntaxError as soon as the expression is assigned.
            // After that the variable finds nothing: GetValue gives "", and Content and
            // PreviewPosition stay null.
            var variable = new FileContentsRegexVariable { RegularExpression = @"Invoice (\d+" };

            Assert.NotNull(variable.SyntaxError);
            Assert.Equal("", ValueFor(variable, MakeDocument("txt", Lines)));
            variable.ExtractFromText(Lines[0]);
            Assert.Null(variable.Content);
            Assert.Null(variable.PreviewPosition);

            variable.RegularExpression = @"Invoice (\d+)";
            Assert.Null(variable.SyntaxError);
        }

        /// <summary>
        /// Without a pattern, the order picks which date is found: year-month-day gives
        /// "2024-12-01", and day-month-year gives "03.11.2024". The text holds no date in
        /// month-year-day order.
        /// </summary>
        [Theory]
        [InlineData("ymd", "2024-12-01")]
        [InlineData("dmy", "03.11.2024")]
        [InlineData("myd", null)]
        public void DateWithoutPatternIsFoundInTheInputDateOrder(string order, string expected)
        {
            var variable = new FileContentsDateVariable { InputDateOrder = order };
            variable.ExtractFromText(string.Join("\n", Lines));
            Assert.Equal(expected, variable.Content);
        }

        [Fact]
        public void UnreadableFileGivesNoValue()
        {
            // A text file named .pdf makes the PDF reader throw FileContentReaderException.
            // Through GetValue the same file just gives "".
            FileInfo notPdf = MakeDocument("txt", Lines).CopyTo(Path.Combine(Watched, "broken.pdf"));

            Assert.Throws<FileContentReaderException>(() => new PdfContentReader(notPdf).ReadContent());
            Assert.Equal("", ValueFor(new FileContentsRegexVariable { RegularExpression = "Invoice" }, notPdf));
        }

        [Fact]
        public void CloneIsIndependent()
        {
            // Changing the clone's dictionary item and then clearing the list leaves the
            // original's item untouched. The clone keeps the same Id.
            var variable = new FileContentsDictionaryVariable { Dictionary = { new VariableDictionaryItem { Find = "a", Return = "b" } } };
            var clone = (FileContentsDictionaryVariable)variable.Clone();
            clone.Dictionary[0].Find = "c";
            clone.Dictionary.Clear();

            Assert.Equal("a", variable.Dictionary.Single().Find);
            Assert.Equal(variable.Id, clone.Id);
        }
    }
}
