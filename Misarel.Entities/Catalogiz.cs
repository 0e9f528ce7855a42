/*
 * Holds one file-system item with its type, scan flags and last scan time, and creates Scan
 * records tied to its Id.
 */
using System;
using SQLite;

namespace Misarel.Entities
{
  public class Catalogiz : Base.KeyIntEntity
  {
    /// <summary>
    /// Takes the latest Finish among this item's scans, and falls back to the year-1 date when it
    /// has none.
    /// </summary>
    const string LAST_SCAN = "select ifnull(max(s.Finish), date('0001-01-01')) from Scan s where s.CatalogizId = Id";
    private int _fileSystemItem;
    private FileSystemType _fileSystemType;
    private DateTime _lastScan;
    private bool _automatic;
    private bool _needScan;

    /// <summary>
    /// Shares index UX_SysItem with FileSystemType, which takes position 0 while this property
    /// takes position 1.
    /// </summary>
    [DbIndex("UX_SysItem", 1, true, false)]
    public int FileSystemItem
    {
      get { return _fileSystemItem; }
      set { _fileSystemItem = value; }
    }
    [DbIndex("UX_SysItem", 0, true, false)]
    public FileSystemType FileSystemType
    {
      get { return _fileSystemType; }
      set { _fileSystemType = value; }
    }
    [DbExpression(LAST_SCAN)]
    public DateTime LastScan
    {
      get { return _lastScan; }
      private set { _lastScan = value; }
    }
    public bool Automatic
    {
      get { return _automatic; }
      set { _automatic = value; }
    }
    public bool NeedScan
    {
      get { return _needScan; }
      set { _needScan = value; }
    }
    public Scan CreateNewScan()
    {
      // One timestamp serves as both Start and Finish, so a new scan begins with zero length;
      // Start is also part of Scan's key.
      var time = DateTime.Now;
      return new Scan
      {
        CatalogizId = Id,
        Start = time,
        Finish = time,
        FileCount = 0,
      };
    }
  }
}
