// Stand-in for the Windows shell (Microsoft.WindowsAPICodePack.Shell), which these machines lack:
// only the members that Misarel calls, with a few properties read from the file system.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellFile : IDisposable
    {
        private ShellFile(FileInfo info)
        {
            Properties = new ShellProperties(info);
            Thumbnail = new ShellThumbnail();
        }

        public static ShellFile FromFilePath(string path)
        {
            var info = new FileInfo(path);
            if (!info.Exists)
                throw new FileNotFoundException("File not found", path);
            return new ShellFile(info);
        }

        public ShellProperties Properties { get; private set; }

        public ShellThumbnail Thumbnail { get; private set; }

        public void Dispose()
        {
        }
    }

    public class ShellProperties
    {
        // The shell's storage property set (FMTID_Storage) holds these four.
        private static readonly Guid Storage = new Guid("B725F130-47EF-101A-A5F1-02608C9EEBAC");

        internal ShellProperties(FileInfo info)
        {
            const PropertyTypeOptions system = PropertyTypeOptions.IsInnate | PropertyTypeOptions.IsViewable;
            DefaultPropertyCollection = new IShellProperty[]
            {
                new FileSystemProperty("System.ItemNameDisplay", new PropertyKey(Storage, 10), "Name", info.Name, PropertyTypeOptions.IsViewable),
                new FileSystemProperty("System.Size", new PropertyKey(Storage, 12), "Size", (ulong)info.Length, system),
                new FileSystemProperty("System.DateModified", new PropertyKey(Storage, 14), "Date modified", info.LastWriteTime, system),
                new FileSystemProperty("System.DateCreated", new PropertyKey(Storage, 15), "Date created", info.CreationTime, system),
            };
        }

        public IEnumerable<IShellProperty> DefaultPropertyCollection { get; private set; }
    }

    /// <summary>
    /// Thumbnails are a renderer's work: the stand-in renders none.
    /// </summary>
    public class ShellThumbnail
    {
        public BitmapSource MediumBitmapSource { get { return null; } }

        public BitmapSource LargeBitmapSource { get { return null; } }
    }
}
