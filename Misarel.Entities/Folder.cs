using System;
using System.IO;
using System.Linq;
using SQLite;
using Misarel.Entities.Base;

namespace Misarel.Entities
{
  /// <summary>
  /// Name is the path relative to the volume's root, without leading or trailing separator.
  /// </summary>
  public class Folder : KeyIntEntity, IFileSystemItem
  {
    private static readonly char[] Separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

    public Folder()
    {
    }

    public Folder(Volume volume, string path)
    {
      VolumeId = volume.Id;
      var root = volume.GetRoot();
      if (Volume.IsUnderRoot(root, path))
        path = path.Substring(root.Length);
      Name = GetPurePath(path);
    }

    [ForeignKey("FK_volume", typeof(Volume)), DbIndex("UX_FolderName", 0, true)]
    public int VolumeId { get; set; }

    [DbIndex("UX_FolderName", 1, true)]
    public string Name { get; set; }

    public string NameUpper
    {
      get { return (Name ?? "").ToUpper(); }
      protected set { }
    }

    public string[] Paths
    {
      get { return GetNameParts(Name); }
    }

    public string LastPart
    {
      get { return Paths.LastOrDefault(); }
    }

    /// <summary>
    /// Drops the root and the leading and trailing separators; a relative name comes back as it was.
    /// </summary>
    public static string GetPurePath(string path)
    {
      if (Path.IsPathRooted(path))
        path = path.Substring(Path.GetPathRoot(path).Length);
      return path.Trim(Separators);
    }

    public static string[] GetNameParts(string name)
    {
      return (name ?? "").Split(Separators, StringSplitOptions.RemoveEmptyEntries);
    }
  }
}
