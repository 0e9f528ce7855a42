using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Misarel.Entities;
using System.IO;

namespace Misarel.DataAccess.Dal
{
    /// <summary>
    /// Provides methods for access to folder table.
    /// </summary>
    public class FolderDataContext : EntityDataContext<Folder>
    {
        #region -- GetFolders -- 
        private Folder GetByPath(int volumeId, string path)
        {
            // The path is normalized before comparing with stored names, which are matched exactly
            // here.
            path = Folder.GetPurePath(path);

            return GetTable()
                .Where(f => f.VolumeId == volumeId)
                .Where(f => f.Name == path)
                .SingleOrDefault();
        }
        public Folder GetOrAddFolder(Folder folder)
        {
            // Only unsaved folders are looked up; an existing folder with the same path is
            // returned instead of creating a duplicate.
            if (folder.IsNew)
            {
                Folder inDb = GetByPath(folder.VolumeId, folder.Name);
                if (inDb != null)
                    folder = inDb;
                else
                    Save(folder);
            }
            return folder;
        }

        /// <summary>
        /// Get parents of folder by enumerate from deepest to up.
        /// </summary>
        /// <param name="folderName">Name of folder.</param>
        /// <param name="volumeId">Id ov volume of folder.</param>
        /// <param name="andRoot">If it true then enumate zero parent.</param>
        /// <returns>Folders in database.</returns>
        public IEnumerable<Folder> GetParents(string folderName, int volumeId, bool andRoot)
        {
            // Path parts are dropped from the end, so folders are yielded deepest first.
            List<string> path = Folder.GetNameParts(Folder.GetPurePath(folderName)).ToList();
            int level = 0;

            while (path.Count > 0)
            {
                // Lookup by the uppercased joined path, making the match case-insensitive.
                string name = string.Join(Path.DirectorySeparatorChar.ToString(), path).ToUpper();
                Folder folder = GetTable()
                    .Where(f => f.VolumeId == volumeId)
                    .Where(f => f.NameUpper == name)
                    .FirstOrDefault();
                // Level 0 is the folder itself and is yielded only when andRoot is set; parents
                // missing from the database are skipped.
                if (folder != null && (level > 0 || andRoot))
                    yield return folder;
                path.RemoveAt(path.Count - 1);
                level++;
            }
        }

        /// <summary>
        /// Get parents of folder by enumerate from deepest to up.
        /// </summary>
        /// <param name="folder">Folder whose parents are enumerated.</param>
        /// <param name="andRoot">If it true then enumate zero parent.</param>
        /// <returns>Folders in database.</returns>
        public IEnumerable<Folder> GetParents(Folder folder, bool andRoot)
        {
            return GetParents(folder.Name, folder.VolumeId, andRoot);
        }


        public IEnumerable<Folder> GetChilds(Folder folder, bool andRoot)
        {
            // The trailing separator keeps siblings such as "A\BC" out of the children of "A\B".
            string p = folder.NameUpper + Path.DirectorySeparatorChar;
            IEnumerable<Folder> folds = GetTable()
                .Where(f => f.VolumeId == folder.VolumeId)
                .Where(f => f.NameUpper.StartsWith(p))
                .AsEnumerable();
            // The folder itself goes first when andRoot is set.
            if (andRoot)
                folds = new[] { folder }.Concat(folds);


            return folds;
        }
        #endregion
    }
}
