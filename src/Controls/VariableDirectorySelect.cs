/*
 * Directory selector whose text is a VariableTextBox with an insert-variable button. The box shows
 * a shortened path while idle and the full DirectoryPath while it is focused or the variable
 * window is open; isShortened records which form is displayed. Edits are written to DirectoryPath
 * when focus leaves, when the variable window closes, or at once when a variable is inserted. Text
 * and background assigned before the template exists are buffered in fields and applied in
 * OnApplyTemplate.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FileJuggler.ViewModels.Variables;

namespace FileJuggler.Controls
{
	[TemplatePart(Name = "PART_PathVariableTextBox", Type = typeof(VariableTextBox))]
	[TemplatePart(Name = "PART_InsertVariables", Type = typeof(InsertVariableButton))]
	public class VariableDirectorySelect : BaseDirectorySelect
	{
		private VariableTextBox pathTextBox;
		private InsertVariableButton insertVariables;
		private bool mouseOverVariablesButton;
		private string initSetTextBoxText;
		private bool isShortened;
		private Brush textboxBackground;

		static VariableDirectorySelect()
		{
			VariablesProperty = DependencyProperty.Register("Variables", typeof(ObservableCollection<VariableViewModel>),
				typeof(VariableDirectorySelect), new UIPropertyMetadata(null));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(VariableDirectorySelect), new FrameworkPropertyMetadata(typeof(VariableDirectorySelect)));
		}

		public VariableDirectorySelect()
		{
			// Valid paths that do not exist yet show the new-folder icon.
			AllowCreateFoldersInternal = true;
			DirectoryPath = "";
		}
		
		protected override void SetFocus()
		{
			pathTextBox.InnerRichTextBox.CaretPosition = pathTextBox.InnerRichTextBox.CaretPosition.DocumentEnd;
			pathTextBox.InnerRichTextBox.Focus();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			pathTextBox = GetTemplateChild("PART_PathVariableTextBox") as VariableTextBox;

			if (pathTextBox == null)
			{
				throw new Exception("VariableDirectorySelect Template does not define PART_PathVariableTextBox");
			}

			pathTextBox.LostFocus += PathTextBoxLostFocus;
			pathTextBox.GotFocus += PathTextBoxGotFocus;
			pathTextBox.TextChanged += PathTextBoxTextChanged;
			pathTextBox.VariableInserted += InsertVariablesOnVariableInserted;
			// A path set before the template existed was kept in initSetTextBoxText and is
			// displayed now in shortened form.
			if (initSetTextBoxText != null)
			{
				pathTextBox.Text = ShortenFolderPath(initSetTextBoxText);
				isShortened = true;
			}

			if (textboxBackground != null)
			{
				pathTextBox.Background = textboxBackground;
			}

			insertVariables = GetTemplateChild("PART_InsertVariables") as InsertVariableButton;

			if (insertVariables == null)
			{
				throw new Exception("VariableDirectorySelect Template does not define PART_InsertVariables");
			}

			insertVariables.MouseEnter += InsertVariablesOnMouseEnter;
			insertVariables.MouseLeave += InsertVariablesOnMouseLeave;
			insertVariables.SelectVariableWindowOpenChanged += InsertVariablesOnSelectVariableWindowOpenChanged;
		}


		internal override void UpdateTextboxText()
		{
			// Stored on every call so that a later OnApplyTemplate can show it. While the inner
			// box is focused the full path is shown for editing; otherwise the shortened form is
			// shown.
			initSetTextBoxText = DirectoryPath;
			if (pathTextBox != null)
			{
				if (!pathTextBox.InnerRichTextBox.IsFocused)
				{
					pathTextBox.Text = ShortenFolderPath(DirectoryPath);
					isShortened = true;
				}
				else
				{
					pathTextBox.Text = DirectoryPath;
					isShortened = false;
				}
			}
		}

		internal override Brush TextboxBackground
		{
			get { return pathTextBox.Background; }
			set
			{
				// Kept so OnApplyTemplate can apply a background set before the text box existed.
				textboxBackground = value;
				if (pathTextBox != null)
				{
					pathTextBox.Background = value;
				}
			}
		}

		private void PathTextBoxGotFocus(object sender, RoutedEventArgs e)
		{
			if (String.IsNullOrEmpty(DirectoryPath))
			{
				return;
			}

			// Focus arriving with a VariableButton as its original source leaves the displayed
			// text unchanged.
			if (e.OriginalSource.GetType() == typeof (VariableButton))
			{
				return;
			}

			if (isShortened)
			{
				pathTextBox.Text = DirectoryPath;
				isShortened = false;
			}
		}

		private void InsertVariablesOnMouseEnter(object sender, MouseEventArgs mouseEventArgs)
		{
			mouseOverVariablesButton = true;
		}

		private void InsertVariablesOnMouseLeave(object sender, MouseEventArgs mouseEventArgs)
		{
			mouseOverVariablesButton = false;
		}

		private void InsertVariablesOnSelectVariableWindowOpenChanged(object sender, bool windowOpen)
		{
			// Opening the window expands the text so a variable goes into the full path. Closing
			// it while the box is unfocused commits the text and shortens it again.
			if (windowOpen && isShortened)
			{
				pathTextBox.Text = DirectoryPath;
				isShortened = false;
			}

			if (!windowOpen && !isShortened && !pathTextBox.InnerRichTextBox.IsFocused)
			{
				DirectoryPath = pathTextBox.Text;
				pathTextBox.Text = ShortenFolderPath(DirectoryPath);
				isShortened = true;
			}
		}

		private void InsertVariablesOnVariableInserted(object sender)
		{
			if (isShortened)
			{
				// The text is written straight into DirectoryPath below, so a shortened form here
				// would replace the full path.
				throw new Exception("Text shouldn't be shortened at this point");
			}

			DirectoryPath = pathTextBox.Text;
			pathTextBox.InnerRichTextBox.CaretPosition = pathTextBox.InnerRichTextBox.Document.ContentEnd;
		}

		private void PathTextBoxTextChanged(object sender)
		{
			// While typing, the icon follows the typed text rather than the committed
			// DirectoryPath.
			if (pathTextBox.IsFocused)
			{
				UpdateIconToPath(pathTextBox.Text);
			}
		}
		
		private void PathTextBoxLostFocus(object sender, RoutedEventArgs e)
		{
			// Focus moving to the browse or variables button keeps the full text and commits
			// nothing, so those buttons act on the full path.
			if (mouseOverVariablesButton || mouseOverBrowseButton)
			{
				return;
			}

			if (!isShortened)
			{
				// Assigning DirectoryPath runs UpdateTextboxText through the change callback. The
				// explicit shortening below also covers the case where the value is unchanged and
				// no callback fires.
				DirectoryPath = pathTextBox.Text;
				pathTextBox.Text = ShortenFolderPath(DirectoryPath);
				isShortened = true;
			}
		}

		public ObservableCollection<VariableViewModel> Variables
		{
			get { return (ObservableCollection<VariableViewModel>)GetValue(VariablesProperty); }
			set { SetValue(VariablesProperty, value); }
		}

		private static readonly DependencyProperty VariablesProperty;
	}
}
