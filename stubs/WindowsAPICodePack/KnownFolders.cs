// Stand-in for Microsoft.WindowsAPICodePack.Shell.KnownFolders (the Windows API Code Pack is not served here):
// the user's known folders that the program names, read from Windows' own known-folder lookup.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class KnownFolder
    {
        public KnownFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public static class KnownFolders
    {
        private static readonly Guid DownloadsId = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        /// <summary>
        /// Each access returns a new object that holds just a path, unlike the Code Pack, whose
        /// known folders also expose the shell folder's other properties.
        /// </summary>
        public static KnownFolder Downloads => new KnownFolder(GetDownloadsPath());

        public static KnownFolder Music => new KnownFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));

        public static KnownFolder Pictures => new KnownFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));

        public static KnownFolder Desktop => new KnownFolder(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));

        public static KnownFolder Videos => new KnownFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));

        private static string GetDownloadsPath()
        {
            if (SHGetKnownFolderPath(DownloadsId, 0, IntPtr.Zero, out IntPtr pathPointer) != 0)
            {
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            }

            try
            {
                return Marshal.PtrToStringUni(pathPointer);
            }
            finally
            {
                Marshal.FreeCoTaskMem(pathPointer);
            }
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid folderId, uint flags, IntPtr token, out IntPtr path);
    }
}
