/*
 * A directory picker built on BasePathSelect that shows the path in a template text box. When the
 * directory exists and the box is unfocused, only the shortened path from ShortenFolderPath is
 * shown. Focusing the box swaps in the full path, and typing updates the icon live. Losing focus
 * commits the text to DirectoryPath. Text and background are cached in fields so values set before
 * the template is applied are pushed to the text box once it exists.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FileJuggler.Controls
{
    [TemplatePart(Name = PART_PathTextBox, Type = typeof(TextBox))]
    public class DirectorySelect : BasePathSelect
    {
        private const string PART_PathTextBox = "PART_PathTextBox";

        private TextBox pathTextBox;

        private bool isShortened = false;

        private string textBoxText;

        static DirectorySelect()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DirectorySelect), new FrameworkPropertyMetadata(typeof(DirectorySelect)));
        }

        public override void OnApplyTemplate()
        {
            // Must precede base.OnApplyTemplate so the browse dialog opens as a folder picker.
            PathSelectType = PathSelectType.DirectorySelect;
            base.OnApplyTemplate();

            pathTextBox = GetTemplateChild(PART_PathTextBox) as TextBox;

            if (pathTextBox == null)
            {
                throw new Exception("DirectorySelect Template does not define " + PART_PathTextBox);
            }

            pathTextBox.LostFocus += PathTextBoxLostFocus;
            pathTextBox.GotFocus += PathTextBoxGotFocus;
            pathTextBox.TextChanged += PathTextBoxTextChanged;
            // DirectoryPath may have changed while pathTextBox was still null, so the cached text
            // and background are replayed here.
            if (textBoxText != null)
            {
                pathTextBox.Text = textBoxText;
            }

            if (textboxBackground != null)
            {
                pathTextBox.Background = textboxBackground;
            }
        }

        /// <summary>
        /// An existing directory is shown shortened, for example "C:\Data\Reports" as "Reports".
        /// Any other path is shown as typed and isShortened is cleared, so focusing will not
        /// overwrite the text.
        /// </summary>
        internal override void UpdateTextboxText()
        {
            if (Directory.Exists(DirectoryPath))
            {
                textBoxText = ShortenFolderPath(DirectoryPath);
                isShortened = true;
            }
            else
            {
                textBoxText = DirectoryPath;
                isShortened = false;
            }

            if (pathTextBox != null)
            {
                pathTextBox.Text = textBoxText;
            }
        }

        private Brush textboxBackground;
        /// <summary>
        /// The getter reads the text box directly. The setter also caches the brush for
        /// OnApplyTemplate.
        /// </summary>
        internal override Brush TextboxBackground
        {
            get { return pathTextBox.Background; }
            set
            {
                textboxBackground = value;
                if (pathTextBox != null)
                {
                    pathTextBox.Background = value;
                }
            }
        }

        public bool AllowCreateFolder
        {
            get => AllowCreateFoldersInternal;
            set => AllowCreateFoldersInternal = value;
        }

        /// <summary>
        /// Replaces the shortened text with the full path and puts the caret at the end so editing
        /// starts from the real path.
        /// </summary>
        private void PathTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(DirectoryPath))
            {
                return;
            }
            else if (isShortened)
            {
                pathTextBox.Text = DirectoryPath;
                pathTextBox.CaretIndex = pathTextBox.Text.Length;
                isShortened = false;
            }
        }

        /// <summary>
        /// Only text typed while focused drives the icon. Programmatic updates, such as writing the
        /// shortened name (which is not a real path), leave the icon alone.
        /// </summary>
        private void PathTextBoxTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            if (pathTextBox.IsFocused)
            {
                UpdateIconToPath(pathTextBox.Text);
            }
        }

        /// <summary>
        /// Empty text is ignored, so clearing the box keeps the previous DirectoryPath.
        /// </summary>
        private void PathTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(pathTextBox.Text))
            {
                return;
            }
            else
            {
                DirectoryPath = pathTextBox.Text;
            }

            // Re-shortens here because an unchanged path skips SetValue and the change callback
            // that would otherwise shorten the text.
            if (Directory.Exists(DirectoryPath))
            {
                pathTextBox.Text = ShortenFolderPath(DirectoryPath);
                isShortened = true;
            }
        }

        protected override void SetFocus()
        {
        }
    }
}
