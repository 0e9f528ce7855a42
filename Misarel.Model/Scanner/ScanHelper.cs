using System.IO;

namespace Misarel.Model.Scanner
{
    internal static class ScanHelper
    {
        private const FileAttributes Skipped = FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary
            | FileAttributes.Offline | FileAttributes.ReparsePoint;

        /// <summary>
        /// A folder is scanned unless its attributes hold one that FileSaver skips files for.
        /// </summary>
        public static bool CanUsePathFull(string path)
        {
            return (new DirectoryInfo(path).Attributes & Skipped) == 0;
        }
    }
}
