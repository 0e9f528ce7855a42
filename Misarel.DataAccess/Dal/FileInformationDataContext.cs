/*
 * Queries and updates stored file records: it looks a file up by volume, folder and name or by
 * content hash, and marks all files in given folders as deleted.
 */
namespace Misarel.DataAccess.Dal
{
    using System.IO;
    using Entities;
    using System.Collections.Generic;
    using System.Linq;

    public class FileInformationDataContext: EntityDataContext<FileInformation>
    {
        public FileInformation FindByPath(int volumeId, int folderId, string filename, bool onlyExist)
        {
            // Only the name part is compared, uppercased to match NameUpper: "C:\docs\a.txt"
            // becomes "A.TXT".
            filename = new FileInfo(filename).Name.ToUpper();

            // With onlyExist false, a file in any state matches; the result is null when no file
            // matches.
            return GetTable()

                .Where(f => f.VolumeId == volumeId)
                .Where(f => f.FolderId == folderId)
                .Where(f => f.NameUpper == filename)
                .Where(f => onlyExist == false || f.State == FileState.Actual)
                .FirstOrDefault();
        }

        private FileInformation FindByPath(FileInformation file, bool onlyExist = false)
        {
            return FindByPath(file.VolumeId, file.FolderId, file.Name, onlyExist);
        }

        public IEnumerable<FileInformation> FindByHash(FileInformation file)
        {
            // A blank hash returns nothing, so files without a hash never match each other.
            if (string.IsNullOrWhiteSpace(file.Hash))
                return Enumerable.Empty<FileInformation>();
            
            return GetTable().Where(f => f.Hash == file.Hash);
        }

        public int SetDeletedFiles(Volume volume, params Folder[] folders)
        {
            // An empty folder list yields no ids, so nothing is updated.
            var fIds = folders.Select(f => f.Id).Distinct().ToArray();
            // Files already marked Deleted are skipped, so they keep their earlier SaveDate.
            return GetTable()
                .Where(t => t.VolumeId == volume.Id)
                .Where(t => t.State != FileState.Deleted)
                .Where(t => fIds.Contains(t.FolderId))
                .Update(t => t.State == FileState.Deleted, t => t.SaveDate == System.DateTime.Now);
        }
    }
}
