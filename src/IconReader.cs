/*
 * Gets shell icons for file names and folders and converts GDI icons into WPF image sources. Each
 * lookup asks the shell for an icon handle, clones it into a managed Icon, and destroys the
 * handle, so the caller owns only the clone. ToImageSource goes from icon to bitmap to a GDI
 * bitmap handle to a WPF source, then deletes that handle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FileJuggler
{
    public class IconReader
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        public enum IconSize { Large, Small }

        public enum FolderType { Open, Closed }

        public static Icon GetFileIcon(string name, IconSize size, bool linkOverlay)
        {
            var shfi = new Shell32.SHFILEINFO();
            // With USEFILEATTRIBUTES and the normal-file attribute, the shell picks the icon from
            // the name alone, so the file need not exist.
            uint flags = Shell32.SHGFI_ICON | Shell32.SHGFI_USEFILEATTRIBUTES;

            // The flags are separate bits, so adding them gives the same result as combining them
            // with OR.
            if (linkOverlay) flags += Shell32.SHGFI_LINKOVERLAY;

            // Check the size specified for return.
            if (IconSize.Small == size)
                flags += Shell32.SHGFI_SMALLICON; // include the small icon flag


            Shell32.SHGetFileInfo(name, Shell32.FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
            // Copy (clone) the returned icon to a new object, thus allowing us
            // to call DestroyIcon immediately
            var icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
            User32.DestroyIcon(shfi.hIcon);		// Cleanup
            return icon;
        }

        public static Icon GetFolderIcon(string name, IconSize size)
        {
            uint flags = Shell32.SHGFI_ICON;

            if (IconSize.Small == size)
                flags += Shell32.SHGFI_SMALLICON; // include the small icon flag

            var shfi = new Shell32.SHFILEINFO();

            // Without USEFILEATTRIBUTES, the shell looks at the actual path given.
            Shell32.SHGetFileInfo(name, 0, ref shfi, (uint)Marshal.SizeOf(shfi), flags);
            Icon.FromHandle(shfi.hIcon);
            var icon = (Icon)Icon.FromHandle(shfi.hIcon).Clone();
            User32.DestroyIcon(shfi.hIcon);		// Cleanup
            return icon;
        }

        public static ImageSource ToImageSource( Icon icon )
        {
            IntPtr hBitmap;
            using (Bitmap bitmap = icon.ToBitmap())
            {
                hBitmap = bitmap.GetHbitmap();
            }

            ImageSource wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            // The handle from GetHbitmap is a GDI object that must be deleted explicitly, and a
            // failed delete is raised as a Win32Exception.
            if (!DeleteObject(hBitmap))
                throw new Win32Exception();

            return wpfBitmap;
        }
    }
}
