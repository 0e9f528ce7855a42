using System;
using System.IO;
using System.Linq;
using SQLite;
using Misarel.Entities.Base;

namespace Misarel.Entities
{
  /// <summary>
  /// A ready drive: Name is its root, UniqName its label and size, so a disk keeps its record
  /// when it comes back under another root.
  /// </summary>
  public class Volume : KeyIntEntity
  {
    public Volume()
    {
    }

    /// <summary>
    /// Takes the ready drive whose root is the longest prefix of the path; none leaves it empty.
    /// </summary>
    public Volume(string path)
    {
      var drive = DriveInfo.GetDrives()
        .Where(d => d.IsReady && IsUnderRoot(d.RootDirectory.FullName, path))
        .OrderByDescending(d => d.RootDirectory.FullName.Length)
        .FirstOrDefault();
      if (drive == null)
        return;
      Name = drive.RootDirectory.FullName;
      UniqName = string.Format("{0}:{1}", drive.VolumeLabel, drive.TotalSize);
      DriveType = drive.DriveType;
    }

    public string Name { get; set; }

    [DbIndex("UX_VolumeUniqName", unique: true)]
    public string UniqName { get; set; }

    public DriveType DriveType { get; set; }

    public bool IsReady
    {
      get { return Name != null && Directory.Exists(Name); }
    }

    public string GetRoot()
    {
      return Name;
    }

    /// <summary>
    /// The path is the root itself or lies under it.
    /// </summary>
    public static bool IsUnderRoot(string root, string path)
    {
      if (string.IsNullOrEmpty(root) || path == null || !path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
        return false;
      return path.Length == root.Length
        || root.EndsWith(Path.DirectorySeparatorChar.ToString())
        || path[root.Length] == Path.DirectorySeparatorChar
        || path[root.Length] == Path.AltDirectorySeparatorChar;
    }

    public override string ToString()
    {
      string type;
      switch (DriveType)
      {
        case DriveType.CDRom: type = Properties.DriveType.CDRom; break;
        case DriveType.Fixed: type = Properties.DriveType.Fixed; break;
        case DriveType.Network: type = Properties.DriveType.Network; break;
        case DriveType.Removable: type = Properties.DriveType.Removable; break;
        default: type = DriveType.ToString(); break;
      }
      return string.Format("{0} ({1})", Name, type);
    }
  }
}
