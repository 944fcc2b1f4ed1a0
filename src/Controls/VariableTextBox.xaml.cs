/*
 * Edits text in which variables appear as buttons inside a rich text box, and keeps it in step
 * with a Text string that writes each variable as its Id between two pipe characters. Setting Text
 * rebuilds the document through GetFlowDocumentFromText. Edits in the document rebuild Text
 * through GetTextFromFlowDocument, and textPropertyUpdating and innerRichTextBoxUpdating stop each
 * direction from setting off the other. The Variables collection is watched: removed variables are
 * cut out of Text, and replaced ones have their buttons renamed. Clicking an options variable's
 * button opens an editor, and the returned variable goes back at the same index. Pastes are
 * reduced to plain text.
 */
namespace FileJuggler.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;

    using FileJuggler.ViewModels;
    using FileJuggler.ViewModels.Variables;

    using FileJugglerCore.Variables;

    using Point = System.Windows.Point;

    /// <summary>
    ///     Variable containing text box with functions to insert variables
    /// </summary>
    public partial class VariableTextBox : UserControl
    {
        /// <summary>
        /// Text binds two-way by default, so edits in the box reach a bound source without setting
        /// the binding Mode.
        /// </summary>
        private static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(VariableTextBox),
                new FrameworkPropertyMetadata(
                    "",
                    TextPropertyChanged)
                {
                    BindsTwoWayByDefault = true
                });

        private static readonly DependencyProperty VariablesProperty =
            DependencyProperty.Register(
                "Variables",
                typeof(ObservableCollection<VariableViewModel>),
                typeof(VariableTextBox),
                new UIPropertyMetadata(
                    null,
                    VariablesPropertyChanged));

        /// <summary>
        /// The command given to options-variable buttons. The constructor sets it once to a
        /// RelayCommand that calls SelectVariabel.
        /// </summary>
        private static readonly DependencyProperty VariableSelectCommandProperty =
            DependencyProperty.Register(
                "VariableSelectCommand",
                typeof(ICommand),
                typeof(VariableTextBox),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Set while Text is being turned into a document, so the resulting TextChanged on the
        /// inner box does not write Text back.
        /// </summary>
        private bool textPropertyUpdating;

        /// <summary>
        /// Set while the document is being written into Text. It stops TextPropertyChanged from
        /// rebuilding the document the user is editing, which would also jump the caret to the end.
        /// </summary>
        private bool innerRichTextBoxUpdating;

        public VariableTextBox()
        {
            InitializeComponent();
            RichTextBoxPadding = new Thickness(0, 5, 0, 0);
            VariableSelectCommand = new RelayCommand(SelectVariabel) { IsEnabled = true };

            InnerRichTextBox.TextChanged += InnerRichTextBoxOnTextChanged;
            InnerRichTextBox.IsDocumentEnabled = true;
            // Every paste into the inner box passes through PasteHandler first.
            DataObject.AddPastingHandler(InnerRichTextBox, PasteHandler);
        }

        /// <summary>
        /// Hides UserControl.IsFocused and reports the focus state of the inner rich text box
        /// instead.
        /// </summary>
        public new bool IsFocused
        {
            get
            {
                return InnerRichTextBox.IsFocused;
            }
        }

        public delegate void VariableTextBoxTextChangedEventHandler(object sender);

        /// <summary>
        /// Raised after each change of Text, whether Text was set from outside or came from edits
        /// in the box.
        /// </summary>
        public event VariableTextBoxTextChangedEventHandler TextChanged;

        public Thickness RichTextBoxPadding
        {
            get
            {
                return InnerRichTextBox.Padding;
            }

            set
            {
                InnerRichTextBox.Padding = value;
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Rebuilds the document first and then raises TextChanged. UpdateFlowDocumentFromText
        /// skips the rebuild when the change came from the box itself.
        /// </summary>
        private static void TextPropertyChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var textBox = dependencyObject as VariableTextBox;
            if (textBox != null)
            {
                textBox.UpdateFlowDocumentFromText();
                if (textBox.TextChanged != null)
                {
                    textBox.TextChanged(textBox);
                }
            }
        }

        /// <summary>
        /// Without Variables, the pipe-delimited Ids cannot be turned into buttons, so the document
        /// is left unchanged. VariablesPropertyChanged calls this method again once a collection is
        /// set.
        /// </summary>
        private void UpdateFlowDocumentFromText()
        {
            if (Variables == null)
            {
                return;
            }

            if (!innerRichTextBoxUpdating)
            {
                textPropertyUpdating = true;
                InnerRichTextBox.Document = GetFlowDocumentFromText(Text);
                InnerRichTextBox.CaretPosition = InnerRichTextBox.CaretPosition.DocumentEnd;
                textPropertyUpdating = false;
            }
        }

        private void InnerRichTextBoxOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            if (!textPropertyUpdating)
            {
                innerRichTextBoxUpdating = true;
                SetValue(TextProperty, GetTextFromFlowDocument(InnerRichTextBox.Document));
                innerRichTextBoxUpdating = false;
            }

            // Sets the page 1000 pixels wider than the box so long text stays on one line instead
            // of wrapping. For example, a 300-pixel box gets a 1300-pixel page.
            InnerRichTextBox.Document.PageWidth = InnerRichTextBox.ActualWidth + 1000;
        }

        /// <summary>
        /// Splits the text on '|': even-numbered parts are plain runs and odd-numbered parts are
        /// variable Ids. For example, C:\|G|\out, where G is an Id in Variables, gives the run C:\,
        /// a button for G, and the run \out. An Id that is not a Guid or matches no variable
        /// produces nothing, so later edits in the box write Text without it. An empty string gives
        /// an empty document.
        /// </summary>
        private FlowDocument GetFlowDocumentFromText(string text)
        {
            FlowDocument flowDocument;
            if (!string.IsNullOrEmpty(text))
            {
                var para = new Paragraph();

                var parts = text.Split('|');
                for (var i = 0; i < parts.Length; i++)
                {
                    if (i % 2 == 0)
                    {
                        para.Inlines.Add(new Run(parts[i]));
                    }
                    else
                    {
                        InsertVariableInFlowDoc(parts[i], para.ContentEnd);
                    }
                }

                flowDocument = new FlowDocument(para);
            }
            else
            {
                flowDocument = new FlowDocument();
            }

            return flowDocument;
        }

        /// <summary>
        /// Walks the content positions in order and appends each text run. For each VariableButton
        /// inside an InlineUIContainer, it appends the button's Tag between pipes, mirroring
        /// GetFlowDocumentFromText. Paragraph breaks add nothing.
        /// </summary>
        private static string GetTextFromFlowDocument(FlowDocument flowDocument)
        {
            var text = "";
            TextPointer navigator = flowDocument.ContentStart;
            while (navigator != null && navigator.CompareTo(flowDocument.ContentEnd) < 0)
            {
                TextPointerContext context = navigator.GetPointerContext(LogicalDirection.Forward);
                if (context == TextPointerContext.Text)
                {
                    text += navigator.GetTextInRun(LogicalDirection.Forward);
                }

                if (context == TextPointerContext.EmbeddedElement
                    && navigator.Parent.GetType() == typeof(InlineUIContainer))
                {
                    var inlineUIContainer = (InlineUIContainer)navigator.Parent;

                    if (inlineUIContainer.Child.GetType() == typeof(VariableButton))
                    {
                        var variableButton = (VariableButton)inlineUIContainer.Child;
                        text = text + "|" + variableButton.Tag + "|";
                    }
                }

                navigator = navigator.GetNextContextPosition(LogicalDirection.Forward);
            }

            return text;
        }

        public ObservableCollection<VariableViewModel> Variables
        {
            get
            {
                return (ObservableCollection<VariableViewModel>)GetValue(VariablesProperty);
            }

            set
            {
                SetValue(VariablesProperty, value);
            }
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one. It also
        /// rebuilds the document, because Ids in Text can only become buttons once Variables is
        /// known.
        /// </summary>
        private static void VariablesPropertyChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var variableTextBox = dependencyObject as VariableTextBox;

            var oldVariables = dependencyPropertyChangedEventArgs.OldValue as ObservableCollection<VariableViewModel>;
            if (variableTextBox != null && oldVariables != null)
            {
                oldVariables.CollectionChanged -= variableTextBox.VariablesCollectionChanged;
            }

            if (variableTextBox?.Variables != null)
            {
                variableTextBox.UpdateFlowDocumentFromText();

                variableTextBox.Variables.CollectionChanged += variableTextBox.VariablesCollectionChanged;
            }
        }

        private void VariablesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            VariablesOnCollectionChanged(sender, args, this);
        }

        private static void VariablesOnCollectionChanged(
            object sender, 
            NotifyCollectionChangedEventArgs args, 
            VariableTextBox variableTextBox)
        {
            // For a removed variable, every |Id| occurrence is cut out of Text. Setting Text then
            // rebuilds the document without those buttons.
            if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var oldItem in args.OldItems)
                {
                    if (oldItem is VariableViewModel && variableTextBox.Text != null)
                    {
                        variableTextBox.Text = variableTextBox.Text.Replace("|" + (oldItem as VariableViewModel).Id.ToString() + "|", "");
                    }
                }
            }

            // A Replace, such as the one OpenVariableWindow causes, only renames the matching
            // buttons, using the first old and first new item. The document is not rebuilt and
            // Text is not changed.
            if (args.Action == NotifyCollectionChangedAction.Replace)
            {
                variableTextBox.UpdateVariable(
                    (VariableViewModel)args.OldItems[0],
                    (VariableViewModel)args.NewItems[0]);
            }
        }

        public delegate void VariableInsertedEventHandler(object sender);

        public event VariableInsertedEventHandler VariableInserted;

        /// <summary>
        /// Focuses the inner box if needed, then inserts the button at the nearest insertion
        /// position after the caret and raises VariableInserted. The change to the document updates
        /// Text through InnerRichTextBoxOnTextChanged.
        /// </summary>
        public void InsertVariable(VariableViewModel variable)
        {
            if (!InnerRichTextBox.IsFocused)
            {
                InnerRichTextBox.Focus();
            }

            TextPointer insertionPosition = InnerRichTextBox.CaretPosition.GetInsertionPosition(LogicalDirection.Forward);
            InsertVariableInFlowDoc(variable, insertionPosition);

            if (VariableInserted != null)
            {
                VariableInserted(this);
            }
        }

        /// <summary>
        /// Returns without inserting anything when Variables is null, when the Id is not a valid
        /// Guid, or when no variable has that Id. Otherwise the first variable with a matching Id
        /// is used.
        /// </summary>
        private void InsertVariableInFlowDoc(string variableId, TextPointer pointer)
        {
            // Find variable
            if (Variables == null)
            {
                return;
            }

            Guid variableGuid;
            try
            {
                variableGuid = Guid.Parse(variableId);
            }
            catch (FormatException)
            {
                return;
            }

            foreach (VariableViewModel variable in Variables)
            {
                if (variable.Id.Equals(variableGuid))
                {
                    InsertVariableInFlowDoc(variable, pointer);
                    return;
                }
            }
        }

        /// <summary>
        /// Options variables show their Title and get a button that runs VariableSelectCommand with
        /// their Id as the parameter. Other variables show their Name. Constructing the
        /// InlineUIContainer at the pointer inserts it into the document, so no other reference to
        /// it is kept.
        /// </summary>
        private void InsertVariableInFlowDoc(VariableViewModel variable, TextPointer pointer)
        {
            var variableButton = new VariableButton
            {
                VariableName = variable.Name,
                VariableGroup = variable.Group,
                Tag = variable.Id
            };

            if (variable.Type == VariableType.Options)
            {
                variableButton.VariableName = variable.Title;
                variableButton.Style = (Style)Application.Current.FindResource("VariableButtonOptionsStyle");
                variableButton.Command = VariableSelectCommand;
                variableButton.Tag = variable.Id;
                variableButton.CommandParameter = variable.Id;
            }
            else
            {
                variableButton.Style = (Style)Application.Current.FindResource("VariableButtonStyle");
            }

            var container = new InlineUIContainer(variableButton, pointer);
            container.BaselineAlignment = BaselineAlignment.TextBottom;
        }

        private ICommand VariableSelectCommand
        {
            get { return (ICommand) GetValue(VariableSelectCommandProperty); }
            set { SetValue(VariableSelectCommandProperty, value); }
        }

        /// <summary>
        /// Looks up the Guid passed by an options button in Variables and opens that variable's
        /// editor. It throws if the argument is null, is not a Guid, or matches no variable.
        /// </summary>
        private void SelectVariabel(object variableId)
        {
            if (variableId == null)
            {
                throw new ArgumentNullException();
            }

            if (variableId.GetType() != typeof(Guid))
            {
                throw new ArgumentException("Expected Guid. Received type: " + variableId.GetType());
            }

            VariableViewModel variable = null;
            foreach (VariableViewModel var in Variables)
            {
                if (var.Id.Equals((Guid) variableId))
                {
                    variable = var;
                    break;
                }
            }

            if (variable == null)
            {
                throw new Exception("Variable not found: " + variableId);
            }

            OpenVariableWindow(variable);
        }

        /// <summary>
        /// Writing the edited variable back at the same index raises a Replace on the
        /// ObservableCollection, and VariablesOnCollectionChanged turns that into a button rename.
        /// </summary>
        private void OpenVariableWindow(VariableViewModel variable)
        {
            int index = Variables.IndexOf(variable);
            variable = (Application.Current as App).Variables.EditVariableAsClone(
                variable,
                Window.GetWindow(this));
            Variables[index] = variable;
        }

        /// <summary>
        /// Renames every button whose Guid Tag equals the old variable's Id, using Title for
        /// options variables and Name for the rest. The Tag is not touched, so Text, which is built
        /// from Tags, stays the same.
        /// </summary>
        private void UpdateVariable(VariableViewModel oldVariable, VariableViewModel newVariable)
        {
            TextPointer navigator = InnerRichTextBox.Document.ContentStart;
            while (navigator != null && navigator.CompareTo(InnerRichTextBox.Document.ContentEnd) < 0)
            {
                TextPointerContext context = navigator.GetPointerContext(LogicalDirection.Forward);
                if (context == TextPointerContext.EmbeddedElement
                    && navigator.Parent.GetType() == typeof(InlineUIContainer))
                {
                    var inlineUIContainer = (InlineUIContainer)navigator.Parent;

                    if (inlineUIContainer.Child.GetType() == typeof (VariableButton)
                        && (inlineUIContainer.Child as VariableButton).Tag is Guid
                        && (Guid)(inlineUIContainer.Child as VariableButton).Tag == oldVariable.Id)
                    {

                        if (newVariable.Type == VariableType.Options)
                        {
                            (inlineUIContainer.Child as VariableButton).VariableName = newVariable.Title;
                        }
                        else
                        {
                            (inlineUIContainer.Child as VariableButton).VariableName = newVariable.Name;
                        }
                    }
                }

                navigator = navigator.GetNextContextPosition(LogicalDirection.Forward);
            }
        }

        /// <summary>
        /// A paste without RTF data is passed through unchanged. RTF is loaded into a scratch
        /// document and replaced by its plain text, so no formatting or embedded objects reach the
        /// box.
        /// </summary>
        private void PasteHandler(object sender, DataObjectPastingEventArgs dataObjectPastingEventArgs)
        {
            // Make sure paste only uses text
            if (!dataObjectPastingEventArgs.SourceDataObject.GetDataPresent(DataFormats.Rtf, true))
            {
                return;
            }

            var rtfData = dataObjectPastingEventArgs.SourceDataObject.GetData(DataFormats.Rtf) as string;

            // Copy text
            var tempDoc = new FlowDocument();
            tempDoc.SetValue(FlowDocument.TextAlignmentProperty, TextAlignment.Left);
            var tempRange = new TextRange(tempDoc.ContentStart, tempDoc.ContentEnd);
            if (tempRange.CanLoad(DataFormats.Rtf) && !string.IsNullOrEmpty(rtfData))
            {
                // The RTF string is encoded as ASCII bytes so TextRange.Load can read it from a
                // stream.
                var byteArray = System.Text.Encoding.ASCII.GetBytes(rtfData);
                using (var ms = new MemoryStream(byteArray))
                {
                    tempRange.Load(ms, DataFormats.Rtf);
                }
            }

            // copy as plain text
            var dataObject = new DataObject();
            // Each Environment.NewLine in the extracted text is replaced with a single '\n' before
            // the plain text is handed to the paste.
            dataObject.SetData(DataFormats.Text, tempRange.Text.Replace(Environment.NewLine, "\n"));

            // push to textbox
            dataObjectPastingEventArgs.DataObject = dataObject;
        }
    }
}
