namespace Misarel.Entities
{
  public enum Lovely
  {
    None = 0,
    Lovely,
  }

  /// <summary>
  /// FilesFinder keeps the files whose State is below Deleted.
  /// </summary>
  public enum FileState
  {
    Undefined = 0,
    Actual = 1,
    Deleted = 2,
  }

  public enum FileSystemType
  {
    File,
    Folder,
  }

  public enum DocumentType
  {
    Unknow = 0,
    Text,
    Image,
    Music,
    Video,
  }
}
