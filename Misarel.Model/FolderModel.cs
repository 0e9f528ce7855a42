/*
 * Provides static and extension helpers that read and write Folder records, each opening its own
 * data context. Folders are identified by volume id plus path name. GetOrAddFolder builds on
 * FindFolder and raises FolderSaved only when it creates a record. RenameFolder rewrites one path
 * segment across a folder's whole subtree inside one transaction. The full-name helpers prefix a
 * volume root only when the volume reports itself ready.
 */
using Misarel.DataAccess.Dal;
using System;
using System.Linq;
using Misarel.Entities;
using System.IO;

namespace Misarel.Model
{
    public static class FolderModel
    {
        public static Folder GetById(int folderId)
        {
            using (var fc = new FolderDataContext())
            {
                return fc.GetById(folderId);
            }
        }
        public static Folder FindFolder(this Volume volume, string folderPath)
        {
            // The Folder is built only to derive the VolumeId and Name that the query compares
            // against.
            Folder folder = new Folder(volume, folderPath);
            using (var fc = new FolderDataContext())
            {
                return fc.GetByExpressionFirst(
                        f => f.VolumeId == folder.VolumeId && f.Name == folder.Name);
            }
        }

        /// <summary>
        /// Fires once per newly stored folder, after Save; finding an existing folder does not
        /// raise it.
        /// </summary>
        public static event Action<Folder> FolderSaved;
        public static Folder GetOrAddFolder(this Volume volume, string folderPath)
        {
            Folder folder = FindFolder(volume, folderPath);
            if (folder == null)
            {
                folder = new Folder(volume, folderPath);
                using (var fc = new FolderDataContext())
                {
                    fc.Save(folder);
                    if(FolderSaved != null) FolderSaved(folder);
                }
            }
            return folder;
        }

        public static int RenameFolder(this Volume volume, string oldname, string newname)
        {
            // Even when no record exists, a Folder is built so the position of the segment to
            // replace can still be computed.
            Folder folder = FindFolder(volume, oldname) ?? new Folder(volume, oldname);
            // Position of the old folder's last segment. If "a\b" has Paths [a,b], the index is 1,
            // and a child "a\b\c" becomes "a\x\c" when renamed to x.
            int index = folder.Paths.Length - 1;


            //список папок не учитывает имя тома. 
            //При помощи любой папки можно восстановить пути всех как в обратную, так и в прямую сторону
            //По этому, дополнительные папки не требуются
            string newn = new Folder(volume, newname).LastPart;

            using (var fc = new FolderDataContext())
            {
                return fc.RunInTransaction(
                        () => fc.SaveAll(
                            fc.GetChilds(folder, true).Select(f =>
                            {
                                string[] paths = f.Paths;
                                paths[index] = newn;
                                Folder renamed = new Folder(volume, String.Join(Path.DirectorySeparatorChar.ToString(), paths));
                                // The rebuilt folder takes the id of the child it replaces, so the
                                // saved record keeps that identity.
                                renamed.SetId(f);
                                return renamed;
                            })
                        )
                    );
            }
        }

        internal static string GetFolderFullName(Volume volume, Folder folder)
        {
            // When the volume is not ready, only the stored relative name is returned.
            return volume.IsReady ? Path.Combine(volume.GetRoot(), folder.Name) : folder.Name;
        }
        public static string GetFolderFullName(this Folder folder)
        {
            using (var vc = new VolumeDataContext())
            {
                // The volume is looked up by the folder's VolumeId, because the folder carries no
                // root of its own.
                Volume volume = vc.GetById(folder.VolumeId);
                return GetFolderFullName(volume, folder);
            }
        }

        public static Folder[] GetParents(string folder, int volumeId, bool add)
        {
            using (var fc = new FolderDataContext())
            {
                return fc.GetParents(folder, volumeId, add).ToArray();
            }
        }

        public static Folder GetFolderForPath(string folderpath)
        {
            using (var vc = new VolumeDataContext())
            {
                Volume v = vc.GetByUniqName(new Volume(folderpath));
                // A path on an unknown volume yields null without any folder query.
                if (v == null) return null;
                return FindFolder(v, folderpath);
            }
        }
    }
}
