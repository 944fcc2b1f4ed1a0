/*
 * Edits a pattern, a list of strings, in a RichTextBox where literal text appears as plain runs
 * and each known element appears as a coloured chip. Pattern and the document are kept in sync in
 * both directions. Typing rebuilds Pattern from the document, and setting Pattern rebuilds the
 * document. Two flags stop each update from firing the other. Elements maps each element key to
 * its display name. It fills the insert button's context menu, and the pattern is re-rendered when
 * it arrives. Literal text is stored regex-escaped and unescaped again for display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace FileJuggler.Controls.Variables.Elements
{
    /// <summary>
    /// Interaction logic for PatternTextBox.xaml
    /// </summary>
    public partial class PatternTextBox : UserControl
    {
        private static readonly DependencyProperty ButtonWidthProperty =
            DependencyProperty.Register("ButtonWidth", typeof(double), typeof(PatternTextBox));

        private static readonly DependencyProperty PatternProperty =
            DependencyProperty.Register("Pattern", typeof(IEnumerable<string>), typeof(PatternTextBox),
                new FrameworkPropertyMetadata(new List<string>(), PatternPropertyChanged)
                { BindsTwoWayByDefault = true });

        private static readonly DependencyProperty ElementsProperty =
            DependencyProperty.Register("Elements", typeof(Dictionary<string, string>), typeof(PatternTextBox),
                new UIPropertyMetadata(null, ElementsPropertyChanged));

        /// <summary>
        /// patternPropertyUpdating is true while Pattern is being pushed into the document.
        /// innerRichTextBoxUpdating is true while document edits are being pushed into Pattern.
        /// Each flag blocks the opposite direction.
        /// </summary>
        bool patternPropertyUpdating = false;
        bool innerRichTextBoxUpdating = false;


        public PatternTextBox()
        {
            InitializeComponent();

            RichTextBoxPadding = new Thickness(0,3, 0, 0);

            InnerRichTextBox.TextChanged += InnerRichTextBoxOnTextChanged;
            DataObject.AddPastingHandler(InnerRichTextBox, PasteHandler); 
        }

        public event EventHandler PatternUpdated;

        private void InnerRichTextBoxOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            if (!patternPropertyUpdating)
            {
                innerRichTextBoxUpdating = true;
                // Setting Pattern triggers PatternPropertyChanged, and innerRichTextBoxUpdating
                // makes UpdatePattern skip it, so the document being edited is not replaced under
                // the caret.
                SetValue(PatternProperty, GetPatternFromFlowDocument(Elements, InnerRichTextBox.Document));
                PatternUpdated?.Invoke(this, new EventArgs());                    
                innerRichTextBoxUpdating = false;
            }

            // Making the page 1000 wider than the control means text wraps only beyond that width.
            InnerRichTextBox.Document.PageWidth = InnerRichTextBox.ActualWidth + 1000;
        }

        private static IEnumerable<string> GetPatternFromFlowDocument(Dictionary<string, string> patternElements, FlowDocument flowDocument)
        {
            var returnList = new List<string>();

            // Walks the document one context position at a time, from the start up to ContentEnd.
            // Runs and embedded chips are appended in document order.
            for (TextPointer pointer = flowDocument.ContentStart; pointer != null && pointer.CompareTo(flowDocument.ContentEnd) < 0; pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                TextPointerContext pointerContext = pointer.GetPointerContext(LogicalDirection.Forward);

                if (pointerContext == TextPointerContext.Text)
                {
                    string runText = pointer.GetTextInRun(LogicalDirection.Forward);
                    // Literal text is regex-escaped, so a run "a.b" is stored as "a\.b".
                    runText = Regex.Escape(runText);
                    returnList.Add(runText);

                }
                // Only InlineUIContainer, then Border, then TextBlock matches the chip shape built
                // by InsertElementInFlowDoc. Other embedded elements are skipped.
                if (pointerContext == TextPointerContext.EmbeddedElement && pointer.Parent.GetType() == typeof(InlineUIContainer))
                {
                    var uiContainer = (InlineUIContainer)pointer.Parent;
                    if (uiContainer.Child.GetType() == typeof(Border))
                    {
                        var border = (Border)uiContainer.Child;
                        if (border.Child.GetType() == typeof(TextBlock))
                        {
                            var text = (TextBlock)border.Child;
                            // The chip's Tag holds the element key, not the displayed name.
                            returnList.Add(text.Tag.ToString());
                        }
                    }
                }
            }

            return returnList;
        }



        public double ButtonWidth
        {
            get => (double)GetValue(ButtonWidthProperty);
            set => SetValue(ButtonWidthProperty, value);
        }

        public IEnumerable<string> Pattern
        {
            get => (IEnumerable<string>)GetValue(PatternProperty);
            set => SetValue(PatternProperty, value);
        }

        private static void PatternPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var patternTextBox = (PatternTextBox)obj;

            // Without Elements, chips and runs cannot be told apart. Rendering waits until
            // ElementsPropertyChanged sets Elements and re-renders the current Pattern.
            if(patternTextBox.Elements == null)
            {
                return;
            }

            UpdatePattern(patternTextBox, (IEnumerable<string>)e.NewValue);
        }

        private static void UpdatePattern(PatternTextBox thisBox, IEnumerable<string> newPattern)
        {
            if (!thisBox.innerRichTextBoxUpdating)
            {
                thisBox.patternPropertyUpdating = true;             
                thisBox.InnerRichTextBox.Document = GetFlowDocumentFromPattern(thisBox.Elements, newPattern);
                // Replacing the document resets the caret, so it is put at the end.
                thisBox.InnerRichTextBox.CaretPosition = thisBox.InnerRichTextBox.CaretPosition.DocumentEnd;
                thisBox.patternPropertyUpdating = false;
            }
        }

        /// <summary>
        /// Each entry that is a key of Elements becomes a chip that shows the mapped name, and any
        /// other entry becomes an unescaped run. For example, with Elements mapping "k" to "Name",
        /// the pattern ["a\.b", "k"] gives the run "a.b" followed by a chip labelled "Name" and
        /// tagged "k".
        /// </summary>
        private static FlowDocument GetFlowDocumentFromPattern(Dictionary<string, string> patternElements, IEnumerable<string> pattern)
        {
            var paragraph = new Paragraph();
            foreach (var patternElement in pattern)
            {
                if (patternElements.ContainsKey(patternElement))
                {
                    InsertElementInFlowDoc(paragraph.ContentEnd, patternElements[patternElement], patternElement);
                }
                else
                {
                    paragraph.Inlines.Add(new Run(Regex.Unescape(patternElement)));
                }
            }

            return new FlowDocument(paragraph);
        }

        /// <summary>
        /// A menu item that carries the element to insert and the box that owns it, so the static
        /// click handler can reach that box.
        /// </summary>
        private class ElementMenuItem : MenuItem
        {
            public string ElementName { get; set; }
            public string ElementValue { get; set; }
            public PatternTextBox PatternTextBox { get; set; }
        }

        public Dictionary<string, string> Elements
        {
            get => (Dictionary<string, string>)GetValue(ElementsProperty);
            set => SetValue(ElementsProperty, value);
        }

        private static void ElementsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var patternTextBox = (PatternTextBox)dependencyObject;
            // The menu is rebuilt from scratch on each Elements change.
            patternTextBox.ButtonContextMenu.Items.Clear();
            foreach (var pair in (Dictionary<string, string>) dependencyPropertyChangedEventArgs.NewValue)
            {
                var menuItem = new ElementMenuItem
                {
                    Header = pair.Value,
                    ElementName = pair.Value,
                    ElementValue = pair.Key,
                    PatternTextBox = patternTextBox
                };
                menuItem.Click += MenuItemOnClick;
                patternTextBox.ButtonContextMenu.Items.Add(menuItem);
            }

            if(patternTextBox.Pattern != null)
            {
                UpdatePattern(patternTextBox, patternTextBox.Pattern);
            }
        }

        private static void InsertElementInFlowDoc(TextPointer pointer, string name, string value)
        {
            // The InlineUIContainer constructor that takes a TextPointer inserts the chip at that
            // position. Its TextBlock shows the name, and its Tag keeps the key that
            // GetPatternFromFlowDocument reads back.
            var inlineUiContainer = new InlineUIContainer(
                new Border()
                {
                    Background = new SolidColorBrush(Color.FromArgb(255, 150, 182, 255)),
                    Padding = new Thickness(3, 0, 3, 0),
                    Child = new TextBlock()
                    {
                        Text = name,
                        Tag = value
                    }
                }, pointer);
            // TextBottom lines the chip up with the bottom of the surrounding text.
            inlineUiContainer.BaselineAlignment = BaselineAlignment.TextBottom;
        }

        private static void MenuItemOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            if(sender.GetType() != typeof(ElementMenuItem))
            {
                return;
            }
            var menuItem = (ElementMenuItem)sender;
            if (!menuItem.PatternTextBox.InnerRichTextBox.IsFocused)
            {
                // Focus is given first, so the caret position below belongs to the box the user is
                // editing.
                menuItem.PatternTextBox.InnerRichTextBox.Focus();
            }
            TextPointer patternStart = menuItem.PatternTextBox.InnerRichTextBox.CaretPosition.GetInsertionPosition(LogicalDirection.Forward);
            // Inserting the chip changes the document, and TextChanged then rewrites Pattern with
            // the new key.
            InsertElementInFlowDoc(patternStart, menuItem.ElementName, menuItem.ElementValue);
        }

        private void InsertVariables_OnClick(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            button.ContextMenu.IsOpen = true;            
        }

        /// <summary>
        /// Rich-text pastes are reduced to plain text, so formatting and embedded objects never
        /// enter the pattern. Other paste formats pass through unchanged.
        /// </summary>
        private void PasteHandler(object sender, DataObjectPastingEventArgs dataObjectPastingEventArgs)
        {
            if (dataObjectPastingEventArgs.SourceDataObject.GetDataPresent(DataFormats.Rtf, true))
            {
                string rtfData = dataObjectPastingEventArgs.SourceDataObject.GetData(DataFormats.Rtf) as string;
             
                FlowDocument fd = new FlowDocument();
                fd.SetValue(FlowDocument.TextAlignmentProperty, TextAlignment.Left);
                TextRange tr = new TextRange(fd.ContentStart, fd.ContentEnd);
                if (tr.CanLoad(DataFormats.Rtf) && !string.IsNullOrEmpty(rtfData))
                {
                    byte[] rtfBytes = Encoding.ASCII.GetBytes(rtfData);
                    using (var stream = new MemoryStream(rtfBytes))
                    {
                        // The RTF is loaded into a scratch FlowDocument only to extract its text.
                        tr.Load(stream, DataFormats.Rtf);
                    }
                }

                DataObject dataObject = new DataObject();
                // Environment.NewLine is replaced with "\n" in the pasted text.
                dataObject.SetData(DataFormats.Text, tr.Text.Replace(Environment.NewLine, "\n"));
          
                dataObjectPastingEventArgs.DataObject = dataObject;
            }
        }

        /// <summary>
        /// Passes straight through to the inner RichTextBox. The constructor sets a top padding of
        /// 3.
        /// </summary>
        public Thickness RichTextBoxPadding
        {
            get => InnerRichTextBox.Padding;
            set => InnerRichTextBox.Padding = value; 
        }
    }
}
