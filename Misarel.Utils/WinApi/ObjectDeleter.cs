/*
 * Declares the GDI DeleteObject call from gdi32, which frees a GDI object handle.
 */
using System.Runtime.InteropServices;

namespace Misarel.Utils.WinApi
{
    internal static class ObjectDeleter
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(System.IntPtr handle);
    }
}
