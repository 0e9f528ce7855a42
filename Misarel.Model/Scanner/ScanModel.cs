/*
 * Finds catalogue entries to scan and flags them for scanning. GetNextScan wraps whatever entry
 * the data context picks next, or returns null. GetCatalogizForPath maps a path to its stored
 * volume, folder and file, then looks for an entry: the file's own first, then its folders'
 * entries. SetNeedScan marks an entry and saves it.
 */
using System.IO;
using System.Linq;
using Misarel.DataAccess.Dal;
using Misarel.Entities;
using Misarel.Model.Classes;

namespace Misarel.Model.Scanner
{
    public static class ScanModel
    {
        public static CatalogizWrapper GetNextScan()
        {
            using (var dc = new CatalogizDataContext())
            {
                var catalogiz = dc.GetNextScan();
                return catalogiz == null ? null : new CatalogizWrapper(catalogiz);
            }
        }

        /// <summary>
        /// The catalogue entry that covers the path: a file's own entry, else the entry of its
        /// folder or of the nearest catalogued parent. Only documents that DocumentExecuter knows
        /// are covered.
        /// </summary>
        public static CatalogizWrapper GetCatalogizForPath(string path, bool isFile)
        {
            // A file rejected by FileModel.IsMisarelFile gets null without any database access.
            if (isFile && !FileModel.IsMisarelFile(path))
                return null;
            Volume volume;
            // The longest matching root wins. With stored roots C:\ and C:\Mount, the path
            // C:\Mount\a picks C:\Mount.
            using (var vc = new VolumeDataContext())
                volume = vc.GetAll().Where(v => Volume.IsUnderRoot(v.GetRoot(), path))
                    .OrderByDescending(v => v.GetRoot().Length).FirstOrDefault();
            if (volume == null)
                return null;
            // The Folder is neither looked up nor saved here; it only yields the name relative to
            // the volume root, built from the file's directory when the path is a file.
            var folder = new Folder(volume, isFile ? Path.GetDirectoryName(path) : path);
            var file = isFile ? volume.FindFile(path) : null;
            var parents = FolderModel.GetParents(folder.Name, volume.Id, true);
            using (var dc = new CatalogizDataContext())
            {
                var catalogiz = file == null ? null : dc.GetByExpressionFirst(c => c.FileSystemType == FileSystemType.File && c.FileSystemItem == file.Id);
                // Folders are tried in the order GetParents returns them, and the first one with
                // an entry wins. The lazy Select stops querying at that point.
                catalogiz = catalogiz ?? parents
                    .Select(f => dc.GetByExpressionFirst(c => c.FileSystemType == FileSystemType.Folder && c.FileSystemItem == f.Id))
                    .FirstOrDefault(c => c != null);
                return catalogiz == null ? null : new CatalogizWrapper(catalogiz);
            }
        }

        public static void SetNeedScan(Catalogiz catalogiz)
        {
            catalogiz.NeedScan = true;
            using (var dc = new CatalogizDataContext())
                dc.Save(catalogiz);
        }
    }
}
