/*
 * Wraps a Catalogiz record and resolves, on demand, the file or folder it points to and then that
 * item's volume, caching each once found. The factory saves a new automatic record flagged for
 * scanning before wrapping it. IsValid and ScanOk build on these lazy lookups, so their first call
 * may query the database.
 */
using System;
using Misarel.DataAccess.Dal;
using Misarel.Entities;

namespace Misarel.Model.Classes
{
    public class CatalogizWrapper : EntityWrapper<Catalogiz>
    {
        private IFileSystemItem _systemItem;
        private Volume _volume;

        public static CatalogizWrapper CreateCatalogizWrapper(int fsid, FileSystemType type)
        {
            // New records start with NeedScan set, so ScanOk reports them due as soon as their
            // volume resolves.
            var catalogiz = new Catalogiz {FileSystemItem = fsid, FileSystemType = type, Automatic = true, NeedScan = true};

            using (var dal = new CatalogizDataContext())
                dal.Save(catalogiz);

            return new CatalogizWrapper(catalogiz);
        }

        public CatalogizWrapper(Catalogiz catalogiz)
            : base(catalogiz)
        {
        }

        public IFileSystemItem GetSystemItem()
        {
            if (_systemItem == null)
            {
                // A null lookup result is not cached, so later calls query again; types other than
                // File and Folder throw.
                switch (Entity.FileSystemType)
                {
                    case FileSystemType.File:
                        using (var dal = new FileInformationDataContext())
                            _systemItem = dal.GetById(Entity.FileSystemItem);
                        break;
                    case FileSystemType.Folder:
                        using (var dal = new FolderDataContext())
                            _systemItem = dal.GetById(Entity.FileSystemItem);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }

            return _systemItem;
        }

        public Volume GetVolume()
        {
            if (_volume == null)
            {
                var systemItem = GetSystemItem();
                if (systemItem == null)
                    return null;

                _volume = VolumeModel.GetVolumeById(systemItem.VolumeId);
            }

            return _volume;
        }

        public bool IsValid()
        {
            return GetVolume() != null;
        }

        public bool ScanOk()
        {
            // Short-circuit: volume lookups run only when a scan is due; a LastScan two days and
            // one minute old already counts as due.
            return (Entity.NeedScan || Entity.LastScan.AddDays(2) < DateTime.Now) && IsValid();
        }
    }
}
