/*
 * Shows a modal editor for a custom date variable bound to the given view model. OK sets
 * DialogResult to true and Cancel sets it to false, and the caller reads that value from
 * ShowDialog.
 */
using FileJuggler.ViewModels.Variables;
using System.Windows;
using System.Windows.Controls;

namespace FileJuggler.Controls.Variables
{
    /// <summary>
    /// Interaction logic for CustomDateVariableWindow.xaml
    /// </summary>
    public partial class CustomDateVariableWindow : Window
    {
        public CustomDateVariableWindow(CustomDateVariableViewModel viewModel)
        {
            InitializeComponent();
            // DataContext is set after InitializeComponent, so the XAML bindings first resolve
            // with no source and then rebind.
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
    }
}
