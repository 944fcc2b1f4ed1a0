/*
 * Shows a file's text in a rich text box and highlights where a regex variable's extraction
 * matches it. Show, or the open-file button, picks a file. ReadContents turns that file into plain
 * text through a reader chosen by its extension and loads the text into the box. UpdatePreview
 * then passes the text to the view model, shades the match and the capture, and fills the summary
 * box. Property changes on the view model and edits in the box both lead back to UpdatePreview,
 * and the updatingPreview flag makes a nested call return while a refresh is running.
 */
namespace FileJuggler.Controls
{
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    using FileJuggler.ViewModels.Variables;

    using FileJugglerCore.FileContentReading;
    using FileJugglerCore.Variables.FileContents;

    public partial class FileContentsPreviewWindow
    {
        /// <summary>
        /// The variable being previewed. It is null when the window is opened without one, and
        /// UpdatePreview then returns at once, so the box only shows text.
        /// </summary>
        private readonly FileContentsRegexVariableBaseViewModel fileContentsRegexVariableBaseViewModel;

        /// <summary>
        /// The plain text the regex is applied to and that match and capture indices count into.
        /// ReadContents sets it from the file, and PreviewBoxTextChanged rebuilds it from the box's
        /// runs after edits.
        /// </summary>
        private string filePreviewContent;

        /// <summary>
        /// Guards UpdatePreview against running inside itself. Clearing and shading the document,
        /// or the extraction raising PropertyChanged, can lead back to UpdatePreview, and the flag
        /// makes that inner call return straight away.
        /// </summary>
        private bool updatingPreview;

        public FileContentsPreviewWindow(FileContentsRegexVariableBaseViewModel variableViewModel = null)
        {
            fileContentsRegexVariableBaseViewModel = variableViewModel;

            InitializeComponent();

            if (variableViewModel != null)
            {
                // The handler is kept in a local so the same delegate instance can be removed when
                // the window closes. Without the removal, the view model would keep calling into a
                // closed window.
                PropertyChangedEventHandler updatePreview = (sender, args) => UpdatePreview();
                variableViewModel.PropertyChanged += updatePreview;
                Closed += (sender, args) => variableViewModel.PropertyChanged -= updatePreview;
            }
        }

        /// <summary>
        /// Hides Window.Show so the file is read once the window is shown. The hiding only takes
        /// effect when the call is made through a FileContentsPreviewWindow reference, not through
        /// a Window reference.
        /// </summary>
        public new void Show()
        {
            base.Show();

            // PreviewFile may be set by the caller before Show. When it is null, the box stays
            // empty until a file is opened with the button.
            if (PreviewFile != null)
            {
                ReadContents();
            }
        }

        public string PreviewFile { get; set; }

        private void OpenPreviewFileClick(object sender, RoutedEventArgs e)
        {
            var fileDialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog("Open preview file...");
            fileDialog.Filters.Add(
                new Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogFilter(
                    "Compatible files",
                    ".pdf, .docx, .txt"));
            // The chosen file is only taken if the dialog returns Ok and the path exists.
            // Otherwise PreviewFile and the current preview are left as they were.
            if (fileDialog.ShowDialog()
                == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                if (File.Exists(fileDialog.FileName))
                {
                    PreviewFile = fileDialog.FileName;
                    ReadContents();
                }
            }
        }

        private void ReadContents()
        {
            FileContentReader fileContentReader = null;
            var fileInfo = new FileInfo(PreviewFile);
            // The extension is compared in lower case, so report.PDF uses the PDF reader. Any
            // other extension, or none at all (for example notes.log or README), falls to the
            // plain text reader.
            switch (fileInfo.Extension.ToLower())
            {
                case ".pdf":
                    fileContentReader = new PdfContentReader(fileInfo);
                    break;

                case ".docx":
                    fileContentReader = new DocxContentReader(fileInfo);
                    break;

                default:
                    fileContentReader = new TextFileContentReader(fileInfo);
                    break;
            }

            try
            {
                // A FileContentReaderException puts its message in the box in place of the
                // content, so the regex then runs against that message. Other exception types are
                // not caught here.
                filePreviewContent = fileContentReader.ReadContent();
            }
            catch (FileContentReaderException exception)
            {
                filePreviewContent = exception.Message;
            }

            // Assigning a new Document drops all earlier highlighting and puts the whole content
            // in one paragraph with a single run.
            var para = new Paragraph();
            para.Inlines.Add(filePreviewContent);
            PreviewRichTextBox.Document = new FlowDocument(para);

            UpdatePreview();
        }

        /// <summary>
        /// Turns the character indices in positions into TextPointers and shades the ranges. The
        /// match gets a faint black background with alpha 25. The capture, present only when both
        /// its index and length are set, gets a solid green background. The capture is applied
        /// after the match, so it shows on top where the two overlap.
        /// </summary>
        private void ColorizeBoth(FileContentsPreviewPosition positions)
        {
            var start = PreviewRichTextBox.Document.ContentStart;
            TextPointer matchStart = GetPointerAtIndex(start, positions.MatchIndex);
            // The end index is the start plus the length. For example, a match at index 10 with
            // length 4 ends at index 14.
            TextPointer matchEnd = GetPointerAtIndex(start, positions.MatchIndex + positions.MatchLength);

            TextPointer captureStart = null;
            TextPointer captureEnd = null;
            if (positions.CaptureIndex != null  && positions.CaptureLength != null)
            {
                captureStart = GetPointerAtIndex(start, positions.CaptureIndex.Value);
                captureEnd = GetPointerAtIndex(start, positions.CaptureIndex.Value + positions.CaptureLength.Value);
            }

            TextRange matchMap = new TextRange(matchStart, matchEnd);
            matchMap.Select(matchStart, matchEnd);
            matchMap.ApplyPropertyValue(
                TextElement.BackgroundProperty,
                new SolidColorBrush(Color.FromArgb(25, 0, 0, 0)));

            if (captureStart != null && captureEnd != null)
            {
                TextRange captureMap = new TextRange(captureStart, captureEnd);
                captureMap.Select(captureStart, captureEnd);
                captureMap.ApplyPropertyValue(
                    TextElement.BackgroundProperty,
                    new SolidColorBrush(Color.FromArgb(255, 30, 185, 57)));
            }
        }

        /// <summary>
        /// Steps forward one symbol at a time and counts a step as a character only when the symbol
        /// behind the pointer is text or there is none. Element starts and ends are stepped over
        /// without being counted, so indices into the plain text land on the right spot inside
        /// runs.
        /// </summary>
        private TextPointer GetPointerAtIndex(TextPointer start, int index)
        {
            TextPointer navigator = start;
            int characters = 0;
            while (characters < index && navigator != null)
            {
                TextPointerContext context = navigator.GetPointerContext(LogicalDirection.Backward);
                if (context == TextPointerContext.Text || context == TextPointerContext.None)
                {
                    characters++;
                }

                // When no next position exists, the current pointer is returned. An index past the
                // end therefore maps to the last reachable position rather than to null.
                if (navigator.GetPositionAtOffset(1, LogicalDirection.Forward) == null)
                {
                    return navigator;
                }

                navigator = navigator.GetPositionAtOffset(1, LogicalDirection.Forward);
            }

            return navigator;
        }

        /// <summary>
        /// Runs the variable's extraction again on filePreviewContent and redraws the result: the
        /// highlighting in the box and the text in the summary box.
        /// </summary>
        public void UpdatePreview()
        {
            if (fileContentsRegexVariableBaseViewModel == null)
            {
                return;
            }

            if (updatingPreview)
            {
                return;
            }

            updatingPreview = true;

            SummaryTextBox.Text = "";  // Reset summary text in case new extract fails
            TextRange textRange = new TextRange(
                PreviewRichTextBox.Document.ContentStart,
                PreviewRichTextBox.Document.ContentEnd);
            // Removes all formatting in the document, including the previous match and capture
            // shading, before the new result is drawn.
            textRange.ClearAllProperties();

            // Blank or whitespace-only content skips the extraction, leaving the summary box empty
            // and nothing highlighted.
            if (!string.IsNullOrWhiteSpace(filePreviewContent))
            {
                fileContentsRegexVariableBaseViewModel.ExtractFromText(filePreviewContent);

                if (fileContentsRegexVariableBaseViewModel.PreviewPosition != null)
                {
                    ColorizeBoth(fileContentsRegexVariableBaseViewModel.PreviewPosition);
                }
                
                if (fileContentsRegexVariableBaseViewModel.Content != null)
                {
                    SummaryTextBox.Text = fileContentsRegexVariableBaseViewModel.Content;
                }

                // For the plain regex view model, a syntax error replaces any extracted content in
                // the summary box.
                if (fileContentsRegexVariableBaseViewModel is FileContentsRegexVariableViewModel regexVar)
                {
                    if (regexVar.SyntaxError != null)
                    {
                        SummaryTextBox.Text = regexVar.SyntaxError;
                    }
                }
            }

            updatingPreview = false;
        }

        /// <summary>
        /// Runs on every change to the box, including user edits. It rebuilds filePreviewContent by
        /// joining every text run in document order, so the regex follows the edited text.
        /// Paragraph breaks add no characters, so text from separate paragraphs is joined without
        /// separators.
        /// </summary>
        private void PreviewBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh file content
            filePreviewContent = "";
            TextPointer navigator = PreviewRichTextBox.Document.ContentStart;
            while (navigator != null && navigator.CompareTo(PreviewRichTextBox.Document.ContentEnd) < 0)
            {
                TextPointerContext context = navigator.GetPointerContext(LogicalDirection.Forward);
                if (context == TextPointerContext.Text)
                {
                    filePreviewContent += navigator.GetTextInRun(LogicalDirection.Forward);
                }

                navigator = navigator.GetNextContextPosition(LogicalDirection.Forward);
            }

            UpdatePreview();
        }
    }
}
