/*
 * A modal editor for file-contents variables that merges four resource dictionaries into the
 * window's resources. It also moves the content area for date variables. OK and Cancel set
 * DialogResult for the caller. A modeless preview window can be opened, and it is refreshed when
 * the occurrence setting changes while it is visible.
 */
using FileJuggler.ViewModels;
using FileJuggler.ViewModels.Variables;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FileJuggler.Controls.Variables
{
    /// <summary>
    /// Interaction logic for FileContentsVariableBaseWindow.xaml
    /// </summary>
    public partial class FileContentsVariableBaseWindow : Window
    {
        private FileContentsPreviewWindow previewWindow;
        private FileContentsVariableBaseViewModel fileContentsVariableBaseViewModel;

        public FileContentsVariableBaseWindow(FileContentsVariableBaseViewModel fileContentsVariableBaseViewModel)
        {
            // The view model is kept in a field because AdjustForVariableContent and the preview
            // both need its concrete type.
            this.fileContentsVariableBaseViewModel = fileContentsVariableBaseViewModel;
           
            InitializeComponent();
            DataContext = fileContentsVariableBaseViewModel;

            // This call must follow InitializeComponent, because ContentControl exists only after
            // it.
            AdjustForVariableContent();

            RegisterView("FileContentsDateVariable");
            RegisterView("FileContentsPatternVariable");
            RegisterView("FileContentsWordlistVariable");
            RegisterView("FileContentsDictionaryVariable");
        }

        private void AdjustForVariableContent()
        {
            // Only date variables move the content control, to grid row 8. Every other type keeps
            // the row set in XAML.
            if(fileContentsVariableBaseViewModel is FileContentsDateVariableViewModel)
            {
                Grid.SetRow(ContentControl, 8);
            }
        }

        private void RegisterView(string viewName)
        {
            ResourceDictionary resourceDictionary = new ResourceDictionary();
            // A relative URI to Controls\Variables\FileContentsVariables\<name>.xaml. Merging each
            // file makes its resources available to this window's content.
            resourceDictionary.Source = new Uri("Controls\\Variables\\FileContentsVariables\\" + viewName + ".xaml", UriKind.Relative);
            Resources.MergedDictionaries.Add(resourceDictionary);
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
            // A preview is created only when none exists or the last one was closed. A second
            // click while it is open does nothing.
            if (previewWindow == null || !previewWindow.IsVisible)
            {
                previewWindow = new FileContentsPreviewWindow(fileContentsVariableBaseViewModel);
                previewWindow.Owner = this;
                previewWindow.Show();
            }
        }

        private void OccurrenceChanged(object sender, EventArgs e)
        {
            // Refreshes only a preview that is open. With no preview, occurrence changes are
            // ignored.
            if (previewWindow != null && previewWindow.IsVisible)
            {
                previewWindow.UpdatePreview();
            }
        }
    }
}
