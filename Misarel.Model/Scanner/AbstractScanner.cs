/*
 * Rescans one catalogue entry, a file or a folder, and records the run as a scan row.
 * CreateScanner picks the subclass from the entry's FileSystemType. StartScan saves the scan
 * before running it and lets the subclass's Scan write the files through FileSaver. It then saves
 * the count and finish time and clears the entry's NeedScan flag.
 */
using System;
using System.Linq;
using Misarel.DataAccess.Dal;
using Misarel.Entities;
using Misarel.Model.Classes;

namespace Misarel.Model.Scanner
{
    /// <summary>
    /// Scans one catalogue entry and records the scan.
    /// </summary>
    public abstract class AbstractScanner
    {
        protected AbstractScanner(Catalogiz catalogiz)
        {
            Catalogiz = catalogiz;
        }

        protected Catalogiz Catalogiz { get; private set; }

        public static AbstractScanner CreateScanner(Catalogiz catalogiz)
        {
            switch (catalogiz.FileSystemType)
            {
                case FileSystemType.File:
                    return new FileScanner(catalogiz);
                case FileSystemType.Folder:
                    return new FolderScanner(catalogiz);
                default:
                    // A FileSystemType other than File or Folder has no scanner.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the count of files saved.
        /// </summary>
        protected abstract int Scan(Volume volume, IFileSystemItem item);

        public void StartScan()
        {
            var wrapper = new CatalogizWrapper(Catalogiz);
            var scan = Catalogiz.CreateNewScan();
            using (var dc = new CatalogizDataContext())
            {
                // Saving first gives the scan a stored row while Scan runs. An exception from Scan
                // skips the later saves and leaves NeedScan unchanged.
                dc.SaveScan(scan);
                scan.FileCount = Scan(wrapper.GetVolume(), wrapper.GetSystemItem());
                scan.Finish = DateTime.Now;
                dc.SaveScan(scan);
                Catalogiz.NeedScan = false;
                dc.Save(Catalogiz);
            }
        }

        private class FolderScanner : AbstractScanner
        {
            public FolderScanner(Catalogiz catalogiz) : base(catalogiz)
            {
            }

            /// <summary>
            /// Marks Deleted the files of the folder and of its stored subfolders, then saves those
            /// found on the disk, which makes them Actual again.
            /// </summary>
            protected override int Scan(Volume volume, IFileSystemItem item)
            {
                var folder = (Folder)item;
                Folder[] folders;
                using (var fc = new FolderDataContext())
                    folders = fc.GetChilds(folder, true).ToArray();
                // This must run before the disk pass; in the reverse order it would also mark the
                // files just saved as Deleted.
                using (var dc = new FileInformationDataContext())
                    dc.SetDeletedFiles(volume, folders);
                var saver = new FileSaver(volume, true);
                // Only files for which SaveOneFile returns non-null are counted. For example, 5
                // files found with 1 null result gives 4.
                return new DirectoryScaner().Scan(FolderModel.GetFolderFullName(volume, folder)).Count(f => saver.SaveOneFile(f) != null);
            }
        }

        private class FileScanner : AbstractScanner
        {
            public FileScanner(Catalogiz catalogiz) : base(catalogiz)
            {
            }

            protected override int Scan(Volume volume, IFileSystemItem item)
            {
                var file = (FileInformation)item;
                // One file gives a count of 1 or 0, and unlike the folder scan nothing is marked
                // Deleted first.
                return new FileSaver(volume, true).SaveOneFile(file.GetFileFullName()) != null ? 1 : 0;
            }
        }
    }
}
