// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (the Windows API Code Pack is not served here): the common
// open-file dialog with the members the program calls, shown as the framework's folder or file dialog.
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// Lacks the Code Pack's None member, so Ok is 0 here rather than 1.
    /// </summary>
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel
    }

    public class CommonFileDialogFilter
    {
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            Extensions = extensionList.Split(',').Select(e => e.Trim().TrimStart('*').TrimStart('.')).Where(e => e != "").ToList();
        }

        public string DisplayName { get; }

        public System.Collections.Generic.List<string> Extensions { get; }
    }

    public class CommonOpenFileDialog
    {
        public CommonOpenFileDialog()
        {
        }

        public CommonOpenFileDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }

        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        public bool EnsureReadOnly { get; set; }

        public bool EnsurePathExists { get; set; }

        public bool EnsureValidNames { get; set; }

        public bool AllowNonFileSystemItems { get; set; }

        public string InitialDirectory { get; set; }

        public string FileName { get; private set; }

        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        /// <summary>
        /// Uses the WinForms folder browser or the WPF open-file dialog instead of the Code Pack's
        /// common item dialog. It ignores AllowNonFileSystemItems and keeps one path even with
        /// Multiselect, having no FileNames.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    folderDialog.Description = Title;
                    folderDialog.SelectedPath = InitialDirectory ?? "";
                    if (folderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return CommonFileDialogResult.Cancel;
                    }

                    FileName = folderDialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }

            var fileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = Title,
                Multiselect = Multiselect,
                CheckPathExists = EnsurePathExists,
                CheckFileExists = EnsurePathExists,
                ValidateNames = EnsureValidNames,
                ReadOnlyChecked = EnsureReadOnly,
                InitialDirectory = InitialDirectory ?? "",
                Filter = string.Join("|", Filters.Select(f =>
                    f.DisplayName + "|" + string.Join(";", f.Extensions.Select(e => "*." + e))))
            };
            if (fileDialog.ShowDialog() != true)
            {
                return CommonFileDialogResult.Cancel;
            }

            FileName = fileDialog.FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}
