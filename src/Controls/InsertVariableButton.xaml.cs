/*
 * A button that opens a modal variable picker and inserts the chosen variable into a target
 * VariableTextBox. The list of variables and the target box are dependency properties, normally
 * set by binding. SelectVariableWindowOpenChanged is raised with true before the dialog opens and
 * with false after it closes, whether or not a variable was chosen.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using FileJuggler.ViewModels.Variables;

namespace FileJuggler.Controls
{
    /// <summary>
    /// Interaction logic for InsertVariableButton.xaml
    /// </summary>
    public partial class InsertVariableButton : UserControl
    {
        public InsertVariableButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with a null default, so Variables is null until it is set or bound.
        /// </summary>
        private static readonly DependencyProperty VariablesProperty =
            DependencyProperty.Register(nameof(Variables), typeof(ObservableCollection<VariableViewModel>),
                typeof(InsertVariableButton),
                new UIPropertyMetadata(null));

        public ObservableCollection<VariableViewModel> Variables
        {
            get
            {
                return (ObservableCollection<VariableViewModel>)GetValue(VariablesProperty);
            }
            set => SetValue(VariablesProperty, value);
        }

        private static readonly DependencyProperty TargetVariableTextBoxProperty =
            DependencyProperty.Register(nameof(TargetVariableTextBox), typeof(VariableTextBox),
                typeof(InsertVariableButton),
                new FrameworkPropertyMetadata(null) {BindsTwoWayByDefault = false});

        public VariableTextBox TargetVariableTextBox
        {
            get
            {
                return (VariableTextBox)GetValue(TargetVariableTextBoxProperty);
            }
            set => SetValue(TargetVariableTextBoxProperty, value);
        }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            // The filter passed here is None, and setting Owner to the containing window keeps the
            // dialog above it.
            var selectVariableWindow = new SelectVariableWindow(Variables, SelectVariableFilter.None)
            {
                Owner = Window.GetWindow(this)
            };

            SelectVariableWindowOpenChanged?.Invoke(this, true);

            // Open select variable window modally
            selectVariableWindow.ShowDialog();

            // Fill the target the variable
            if (selectVariableWindow.SelectedVariable != null)
            {
                // Nothing is inserted when the dialog closes without a selection.
                // TargetVariableTextBox must be set, or this throws NullReferenceException.
                TargetVariableTextBox.InsertVariable(selectVariableWindow.SelectedVariable);
            }

            SelectVariableWindowOpenChanged?.Invoke(this, false);
        }

        // HACK to enable the validation after closing the variable WIndow
        public event EventHandler<bool> SelectVariableWindowOpenChanged;
    }
}
