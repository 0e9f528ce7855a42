/*
 * Records one file of a catalogued volume as a database row, tied to its volume and folder by
 * foreign keys. The constructor fills it from a FileInfo, taking the extension and document type
 * from DocumentExecuter when it knows the file. It then calls UpdateTimeInfo, which copies the
 * times and marks the file Actual.
 */
using System;
using System.IO;
using SQLite;
using Misarel.Entities.Base;
using Misarel.Entities.Documents;

namespace Misarel.Entities
{
  public class FileInformation : KeyIntEntity, IFileSystemItem
  {
    public FileInformation()
    {
    }

    public FileInformation(Volume volume, Folder folder, FileInfo info)
    {
      VolumeId = volume.Id;
      FolderId = folder.Id;
      Name = info.Name;
      // A null executer leaves FileExt null and DocumentType at its default value, Unknow.
      var executer = DocumentExecuter.CreateExecuter(info);
      if (executer != null)
      {
        FileExt = executer.FileExt;
        DocumentType = executer.GetDocumentType();
      }
      UpdateTimeInfo(info);
    }

    [ForeignKey("FK_volume", typeof(Volume))]
    public int VolumeId { get; set; }

    [ForeignKey("FK_folder", typeof(Folder))]
    public int FolderId { get; set; }

    public string Name { get; set; }

    public string NameUpper
    {
      get { return (Name ?? "").ToUpper(); }
      // The empty setter makes TableMapping treat NameUpper as a column, since it needs a getter
      // and a setter. A value read back from the database is dropped, so NameUpper always follows
      // Name.
      protected set { }
    }

    /// <summary>
    /// The extension upper-cased, without its dot.
    /// </summary>
    [DbMaxLength(10)]
    public string FileExt { get; set; }

    public DocumentType DocumentType { get; set; }

    public string Hash { get; set; }

    public FileState State { get; set; }

    public DateTime LastWriteTime { get; set; }

    public DateTime LastAccessTime { get; set; }

    /// <summary>
    /// A file found on the disk is Actual again.
    /// </summary>
    public void UpdateTimeInfo(FileInfo info)
    {
      LastWriteTime = info.LastWriteTime;
      LastAccessTime = info.LastAccessTime;
      State = FileState.Actual;
    }
  }
}
