/*
 * A WPF base control for choosing a path, with a template-supplied browse button, a DirectoryPath
 * dependency property and an icon drawn as the text box background. Subclasses supply the text
 * box, the background setter and the text refresh. Whenever DirectoryPath changes, the change
 * callback refreshes both the visible text and the icon, so the browse dialog, bindings and typed
 * input all take the same route. The icon is a folder icon for an existing directory, a new-folder
 * image when folder creation is allowed and the path is valid, and a transparent brush otherwise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.IO;
using System.Windows.Input;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brush = System.Windows.Media.Brush;
using FileJugglerCore.FileSystem;

namespace FileJuggler.Controls
{
    /// <summary>
    /// The template must contain a Button with this name, or OnApplyTemplate throws.
    /// </summary>
    [TemplatePart(Name = PART_BrowseButton, Type = typeof(Button))]
    public abstract class BasePathSelect : Control
    {
        private const string PART_BrowseButton = "PART_BrowseButton";
        internal Button browseButton;

        /// <summary>
        /// Set while the pointer is over the browse button; exposed so subclasses can read the
        /// hover state.
        /// </summary>
        protected bool mouseOverBrowseButton = false;

        /// <summary>
        /// Defaults to an empty string and binds two-way by default. Every change runs
        /// DirectoryPathPropertyChanged, so side effects belong there, not in the CLR setter, which
        /// bindings bypass.
        /// </summary>
        private static readonly DependencyProperty DirectoryPathProperty = DependencyProperty.Register("DirectoryPath",
            typeof(string), typeof(BasePathSelect), new FrameworkPropertyMetadata("",
                DirectoryPathPropertyChanged)
                {BindsTwoWayByDefault = true});

        protected abstract void SetFocus();

        static BasePathSelect()
        {
            // Makes WPF look up the default style keyed by this type rather than by Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BasePathSelect), new FrameworkPropertyMetadata(typeof(BasePathSelect)));
        }

        /// <summary>
        /// Subclasses set this before calling base.OnApplyTemplate; BrowseButtonClick reads it to
        /// decide whether the dialog picks folders.
        /// </summary>
        protected PathSelectType PathSelectType { get; set; }

        /// <summary>
        /// Handlers are attached to the button each time a template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            browseButton = GetTemplateChild(PART_BrowseButton) as Button;

            if (browseButton == null)
            {
                throw new Exception("BaseDirectorySelect Template does not define " + PART_BrowseButton);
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

        public string DirectoryPath
        {
            get
            {
                return (string) GetValue(DirectoryPathProperty);
            }
            set
            {
                // Skips SetValue when the value is unchanged, so assigning the same path does not
                // run the change callback.
                if ((string) GetValue(DirectoryPathProperty) != value)
                {
                    SetValue(DirectoryPathProperty, value);
                }
            }
        }

        /// <summary>
        /// Refreshes the text first and then the icon, both from the new DirectoryPath.
        /// </summary>
        private static void DirectoryPathPropertyChanged(DependencyObject obj,DependencyPropertyChangedEventArgs e)
        {
            BasePathSelect val = (BasePathSelect) obj;
            val.UpdateTextboxText();
            val.UpdateIconToDirectoryPath();
        }

        /// <summary>
        /// When true, a path that does not exist yet but passes PathIsValid gets the new-folder
        /// icon instead of a blank one.
        /// </summary>
        internal bool AllowCreateFoldersInternal { get; set; }

        internal abstract void UpdateTextboxText();

        internal abstract Brush TextboxBackground { get; set; }

        /// <summary>
        /// Opens a single-selection dialog that does not require the chosen path to exist. It
        /// starts in the current DirectoryPath only when that directory exists. On OK, the chosen
        /// name is written to DirectoryPath, which fires the change callback.
        /// </summary>
        private void BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog folderBrowserDialog = new CommonOpenFileDialog();
            folderBrowserDialog.Multiselect = false;
            folderBrowserDialog.EnsureReadOnly = false;
            folderBrowserDialog.EnsurePathExists = false;
            folderBrowserDialog.EnsureValidNames = true;
            folderBrowserDialog.AllowNonFileSystemItems = false;

            // Only the directory variant switches the dialog to folder picking; other types keep
            // the file picker.
            if (PathSelectType == PathSelectType.DirectorySelect)
            {
                folderBrowserDialog.IsFolderPicker = true;
            }

            if (DirectoryPath != "" && Directory.Exists(DirectoryPath))
            {
                folderBrowserDialog.InitialDirectory = DirectoryPath;
            }

            if (folderBrowserDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                if (folderBrowserDialog.FileName != null)
                {
                    try
                    {
                        SetFocus();
                        DirectoryPath = folderBrowserDialog.FileName;
                    }
                    catch
                    {
                    }
                }
            }
        }

        internal void UpdateIconToDirectoryPath()
        {
            UpdateIconToPath(DirectoryPath);
        }
        /// <summary>
        /// Picks the icon in order: an existing directory first, then a creatable path, then blank.
        /// A failed folder-icon lookup also falls through to the blank icon, so some brush is
        /// always assigned.
        /// </summary>
        internal void UpdateIconToPath(string path)
        {
            bool iconSet = false;
            if (Directory.Exists(path))
            {
                iconSet = SetDirectoryIcon(path);
            }
            else if (AllowCreateFoldersInternal && PathIsValid(path))
            {
                SetNewFolderIcon();
                iconSet = true;
            }

            if (iconSet == false)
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

            // Any '|' characters are removed before validation, so a path containing them is
            // judged as if they were absent.
            return PathHelper.IsValidPath(path.Replace("|", ""));
        }

        /// <summary>
        /// Returns false when the folder icon cannot be read, which leaves the caller to set the
        /// blank icon.
        /// </summary>
        private bool SetDirectoryIcon(string directoryPath)
        {
            Icon icon = null;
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

            ImageSource imageSource = IconReader.ToImageSource(icon);
            icon.Dispose();

            // Icons wider than 20 are drawn into a 20×20 box, and smaller ones into 16×16. The
            // negative Viewbox X offsets the image from the brush's left edge by 4 or 6 units
            // respectively.
            if (imageSource.Width > 20)
            {
                Rect r = new Rect
                {
                    X = 0,
                    Y = 0,
                    Width = 20,
                    Height = 20
                };

                System.Windows.Media.ImageDrawing drawing = new System.Windows.Media.ImageDrawing(imageSource, r);

                TextboxBackground = new DrawingBrush(drawing)
                {
                    AlignmentX = System.Windows.Media.AlignmentX.Left,
                    Stretch = Stretch.None,
                    ViewboxUnits = BrushMappingMode.Absolute,
                    Viewbox = new Rect
                    {
                        X = -4,
                        Y = 0,
                        Width = 20,
                        Height = 20
                    }
                };
            }
            else
            {
                Rect r = new Rect
                {
                    X = 0,
                    Y = 0,
                    Width = 16,
                    Height = 16
                };

                System.Windows.Media.ImageDrawing drawing = new System.Windows.Media.ImageDrawing(imageSource, r);

                TextboxBackground = new DrawingBrush(drawing)
                {
                    AlignmentX = System.Windows.Media.AlignmentX.Left,
                    Stretch = Stretch.None,
                    ViewboxUnits = BrushMappingMode.Absolute,
                    Viewbox = new Rect
                    {
                        X = -6,
                        Y = 0,
                        Width = 16,
                        Height = 16
                    }
                };
            }

            return true;
        }

        /// <summary>
        /// A fully transparent brush replaces any earlier icon, so the text box shows no image.
        /// </summary>
        private void SetBlankIcon()
        {
            TextboxBackground = new SolidColorBrush()
            {
                Color = Colors.White,
                Opacity = 0
            };
        }

        /// <summary>
        /// Built on first use and reused for every later new-folder icon on this control.
        /// </summary>
        private ImageBrush newFolderBackground;
        private void SetNewFolderIcon()
        {
            if (newFolderBackground == null)
            {
                Rect r = new Rect
                {
                    X = -3,
                    Y = 0,
                    Width = 15,
                    Height = 13
                };

                newFolderBackground = new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/NewFolder.png"))
                };


                newFolderBackground.AlignmentX = System.Windows.Media.AlignmentX.Left;
                newFolderBackground.Stretch = Stretch.None;
                newFolderBackground.ViewboxUnits = BrushMappingMode.Absolute;
                newFolderBackground.Viewbox = r;
            }

            TextboxBackground = newFolderBackground;
        }

        /// <summary>
        /// Walks the segments from the end, keeps every trailing segment that contains '|', then
        /// adds one more segment and stops. For "C:\Data\Reports\" it gives "Reports"; for
        /// "C:\Data\a|b" it gives "Data\a|b".
        /// </summary>
        protected string ShortenFolderPath(string fullPath)
        {
            string[] pathSections = fullPath.TrimEnd('\\').Split('\\');

            string returnString = "";

            for (int i = pathSections.Length - 1; i >= 0; i--)
            {
                // A segment containing '|' never ends the walk; it is prepended and the loop
                // continues left.
                if (pathSections[i].Contains("|"))
                {
                    if (returnString == "")
                    {
                        returnString = pathSections[i];
                    }
                    else
                    {
                        returnString = pathSections[i] + "\\" + returnString;
                    }
                }
                else if (returnString == "")
                {
                    returnString = pathSections[i];
                    break;
                }
                else
                {
                    // The first segment without '|' after collected ones is included, then the
                    // walk ends.
                    returnString = pathSections[i] + "\\" + returnString;
                    break;
                }
            }
            return returnString;
        }
    }
}
