/*
 * Provides an abstract WPF directory picker built around a two-way bindable DirectoryPath, a
 * templated browse button that opens a folder dialog, and an icon painted as the text box
 * background. Every change to DirectoryPath calls the subclass's UpdateTextboxText first and then
 * refreshes the icon. The icon is the shell folder icon when the directory exists, a new-folder
 * image when creation is allowed and the path is valid, and otherwise transparent. Subclasses
 * supply the text box, its background storage and focus handling, and can read
 * mouseOverBrowseButton to ignore focus loss caused by clicking browse.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using FileJugglerCore.FileSystem;

namespace FileJuggler.Controls
{
	[TemplatePart(Name = "PART_BrowseButton", Type = typeof(Button))]
	public abstract class BaseDirectorySelect : Control
	{
		internal Button browseButton;
		private ImageBrush newFolderBackground;
		protected bool mouseOverBrowseButton;

		static BaseDirectorySelect()
		{
			// The field initializer setting DirectoryPathProperty to null runs before this body,
			// so this assignment is the one that lasts. The default of "" means the path starts
			// empty rather than null, and two-way binding lets a picked folder flow back to the
			// source.
			DirectoryPathProperty = DependencyProperty.Register("DirectoryPath", typeof(string),
				typeof(BaseDirectorySelect),
				new FrameworkPropertyMetadata("", DirectoryPathPropertyChanged) { BindsTwoWayByDefault = true });
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseDirectorySelect),
				new FrameworkPropertyMetadata(typeof(BaseDirectorySelect)));
		}

		public override void OnApplyTemplate() 
		{
			base.OnApplyTemplate();

			// The template must supply this button or the control throws. Handlers are attached
			// each time a template is applied.
			browseButton = GetTemplateChild("PART_BrowseButton") as Button;

			if (browseButton == null)
			{
				throw new Exception("BaseDirectorySelect Template does not define PART_BrowseButton");
			}

			browseButton.Click += BrowseButtonClick;
			browseButton.MouseEnter += BrowseButtonMouseEnter;
			browseButton.MouseLeave += BrowseButtonMouseLeave;
		}

		private void BrowseButtonMouseEnter(object sender, MouseEventArgs e)
		{
			mouseOverBrowseButton = true;
		}

		private void BrowseButtonMouseLeave(object sender, MouseEventArgs e)
		{
			mouseOverBrowseButton = false;
		}

		public string DirectoryPath {
			get
			{
				return (string)GetValue(DirectoryPathProperty);
			}
			set
			{
				if (((string)GetValue(DirectoryPathProperty)) != value)
				{
					SetValue(DirectoryPathProperty, value);
				}
			}
		}
		
		private static readonly DependencyProperty DirectoryPathProperty = null;

		protected abstract void SetFocus();

		private static void DirectoryPathPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var directorySelect = (BaseDirectorySelect)obj;
			directorySelect.UpdateTextboxText();
			directorySelect.UpdateIconToDirectoryPath();
		}

		internal abstract void UpdateTextboxText();


		/// <summary>
		/// When true, a path that does not exist but passes validation shows the new-folder icon
		/// instead of a blank one.
		/// </summary>
		internal bool AllowCreateFoldersInternal { get; set; }

		private void BrowseButtonClick(object sender, RoutedEventArgs e)
		{
			var dlg = new CommonOpenFileDialog();
			dlg.IsFolderPicker = true;
			dlg.Multiselect = false;
			dlg.EnsureReadOnly = false;
			dlg.EnsurePathExists = true;
			dlg.EnsureValidNames = true;
			dlg.AllowNonFileSystemItems = false;
			
			
			// The dialog starts in the current folder only when that folder exists; otherwise it
			// opens at its own default location.
			if (DirectoryPath != "" && Directory.Exists(DirectoryPath))
			{
				dlg.InitialDirectory = DirectoryPath;
			}
			if (dlg.ShowDialog() == CommonFileDialogResult.Ok && dlg.FileName != null)
			{
				try
				{
					// Focusing first means the subclass's UpdateTextboxText, triggered by the
					// assignment below, sees the box focused and shows the full path. Any
					// exception from focusing or assigning is swallowed.
					SetFocus();
					DirectoryPath = dlg.FileName;
				}
				catch
				{
					
				}
			}
		}

		internal abstract Brush TextboxBackground { get; set; }

		internal void UpdateIconToDirectoryPath()
		{
			UpdateIconToPath(DirectoryPath);
		} 

		/// <summary>
		/// If the shell folder icon cannot be read for an existing directory, success stays false
		/// and the blank icon is used.
		/// </summary>
		internal void UpdateIconToPath(string path)
		{
			bool success = false;
			if (Directory.Exists(path))
			{
				success = SetDirectoryIcon(path);
			}
			else if (AllowCreateFoldersInternal && PathIsValid(path))
			{
				SetNewFolderIcon();
				success = true;
			}

			if (!success)
			{
				SetBlankIcon();
			}
		}

		private bool PathIsValid(string path)
		{
			if (path == null)
			{
				return false;
			}
			// '|' characters are removed before validation, so their presence alone does not make
			// a path invalid.
			return PathHelper.IsValidPath(path.Replace("|", ""));
		}

		// Returns whether was able to set icon
		private bool SetDirectoryIcon(string directoryPath)
		{

			System.Drawing.Icon icon = null;
			try
			{
				icon = IconReader.GetFolderIcon(directoryPath, IconReader.IconSize.Small);
			}
			catch
			{
				return false;
			}
			
			if (icon == null)
			{
				return false;
			}

			var imageSource = IconReader.ToImageSource(icon);
			icon.Dispose();
			// Icons wider than 20 are drawn at 20x20 and those up to 20 at 16x16. The negative
			// Viewbox X shifts the left-aligned image right, by 4 or 6 units, to leave padding.
			if (imageSource.Width > 20)
			{
				var rect = new Rect{X = 0, Y = 0, Width = 20, Height = 20};
				var imageDrawing = new ImageDrawing(imageSource, rect);
				TextboxBackground = new DrawingBrush(imageDrawing)
				{
					AlignmentX = AlignmentX.Left,
					Stretch = Stretch.None,
					ViewboxUnits = BrushMappingMode.Absolute,
					Viewbox = new Rect {X = -4, Y = 0, Width = 20, Height = 20}
				};
			}
			else
			{
				var rect = new Rect {X = 0, Y = 0, Width = 16, Height = 16 };
				var imageDrawing = new ImageDrawing(imageSource, rect);
				TextboxBackground = new DrawingBrush(imageDrawing)
				{
					AlignmentX = AlignmentX.Left,
					Stretch = Stretch.None,
					ViewboxUnits = BrushMappingMode.Absolute,
					Viewbox = new Rect { X = -6, Y = 0, Width = 16, Height = 16 }
				};
			}

			return true;
		}

		private void SetBlankIcon()
		{
			// A fully transparent brush is used instead of null, so the background is always set
			// to a brush.
			TextboxBackground = new SolidColorBrush
			{
				Color = Colors.White,
				Opacity = 0
			};
		}

		private void SetNewFolderIcon()
		{
			// The new-folder brush is built once and reused for later calls.
			if (newFolderBackground == null)
			{
				var rect = new Rect { X = -3, Y = 0, Width = 15, Height = 13 };
				newFolderBackground = new ImageBrush();
				newFolderBackground.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/NewFolder.png"));
				newFolderBackground.AlignmentX = AlignmentX.Left;
				newFolderBackground.Stretch = Stretch.None;
				newFolderBackground.ViewboxUnits = BrushMappingMode.Absolute;
				newFolderBackground.Viewbox = rect;
			}

			TextboxBackground = newFolderBackground;
		}
		
		/// <summary>
		/// Walks the segments from the end, keeping each trailing segment that contains '|' plus
		/// the first segment without one, then stops. For "C:\Data\a|b\c|d" this gives "c|d", then
		/// "a|b\c|d", then "Data\a|b\c|d". "C:\Data\Sub\" gives "Sub", and "" gives "".
		/// </summary>
		protected string ShortenFolderPath(string fullPath)
		{
			string[] folders = fullPath.TrimEnd('\\').Split('\\');
			string shortenFolderPath = "";
			for (int i = folders.Length - 1; i >= 0; i--)
			{
				if (folders[i].Contains("|"))
				{
					if (shortenFolderPath == "")
					{
						shortenFolderPath = folders[i];
					}
					else
					{
						shortenFolderPath = folders[i] + "\\" + shortenFolderPath;
					}
				}
				else
				{
					if (shortenFolderPath == "")
					{
						shortenFolderPath = folders[i];
						break;
					}

					shortenFolderPath = folders[i] + "\\" + shortenFolderPath;
					break;
				}
			}

			return shortenFolderPath;
		}
	}
}
