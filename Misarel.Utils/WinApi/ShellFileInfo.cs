/*
 * Asks the Windows shell for a file's type name and its small or large icon. Each property makes a
 * fresh SHGetFileInfo call with the use-file-attributes flag and the normal-file attribute, so the
 * answer comes from the name rather than the disk, and the path need not exist. Icon handles are
 * copied into a WPF bitmap and then destroyed.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Misarel.Utils.WinApi
{
    /// <summary>
    /// Имя типа и значки файла от оболочки Windows; файлу не обязательно существовать
    /// </summary>
    public class ShellFileInfo
    {
        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_TYPENAME = 0x400;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        /// <summary>
        /// The sequential Unicode layout with fixed buffers of 260 and 80 characters matches the
        /// native structure that the call fills; its marshalled size is passed along with it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        private readonly string _fileName;

        public ShellFileInfo(string fileName)
        {
            _fileName = fileName;
        }

        private SHFILEINFO GetInfo(uint flags)
        {
            var info = new SHFILEINFO();
            // If the call fails, the struct stays zeroed, which gives an empty type name and a
            // zero icon handle.
            SHGetFileInfo(_fileName, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), flags | SHGFI_USEFILEATTRIBUTES);
            return info;
        }

        public string TypeName
        {
            get { return GetInfo(SHGFI_TYPENAME).szTypeName; }
        }

        private BitmapSource GetBitmapSource(uint size)
        {
            var hIcon = GetInfo(SHGFI_ICON | size).hIcon;
            // A zero handle means the shell gave no icon, and null is returned.
            if (hIcon == IntPtr.Zero) return null;
            try
            {
                using (var icon = Icon.FromHandle(hIcon))
                using (var bitmap = icon.ToBitmap())
                    return bitmap.CreateBitmapSourceFromBitmap();
            }
            finally
            {
                // Icon.FromHandle does not take ownership of the handle, so it is destroyed here,
                // even when the conversion throws.
                DestroyIcon(hIcon);
            }
        }

        public BitmapSource SmallBitmapSource
        {
            get { return GetBitmapSource(SHGFI_SMALLICON); }
        }

        public BitmapSource LargeBitmapSource
        {
            get { return GetBitmapSource(SHGFI_LARGEICON); }
        }
    }
}
