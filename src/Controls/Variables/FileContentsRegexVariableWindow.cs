/*
 * A modal editor for a file-contents regex variable, with an optional modeless preview window. OK
 * and Cancel set DialogResult for the caller. The preview window is reused while it is open and
 * recreated once it has been closed.
 */
using FileJuggler.ViewModels.Variables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FileJuggler.Controls.Variables
{
    /// <summary>
    /// Interaction logic for FileContentsRegexVariableWindow.xaml
    /// </summary>
    public partial class FileContentsRegexVariableWindow : Window
    {
        /// <summary>
        /// Holds the last preview window opened. It is checked for visibility before a new one is
        /// created.
        /// </summary>
        FileContentsPreviewWindow previewWindow;

        public FileContentsRegexVariableWindow(FileContentsRegexVariableViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void PreviewButtonClick(object sender, RoutedEventArgs e)
        {
            if (previewWindow == null || !previewWindow.IsVisible)
            {
                // The DataContext is passed through an "as" cast, so a view model of another type
                // reaches the preview as null.
                previewWindow = new FileContentsPreviewWindow(DataContext as FileContentsRegexVariableBaseViewModel);
                // Setting Owner keeps the preview above this window and closes it along with this
                // window.
                previewWindow.Owner = this;
                previewWindow.Show();
            }
        }

        private void TextBoxKeyUp(object sender, KeyEventArgs e)
        {
        }
    }
}
