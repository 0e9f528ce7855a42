/*
 * Records one scan run of a Catalogiz row, keyed by that row's Id together with the start time,
 * along with its finish time and file count.
 */
using System;
using SQLite;

namespace Misarel.Entities
{
  public class Scan
  {
    private int _catalogizId;
    private DateTime _start;
    private DateTime _finish;
    private int _fileCount;

    [PrimaryKey, ForeignKey("FK_Catalogiz", typeof(Catalogiz), ForeignKeyAttribute.Action.Cascade, ForeignKeyAttribute.Action.Restrict)]
    public int CatalogizId
    {
      get { return _catalogizId; }
      set { _catalogizId = value; }
    }
    [PrimaryKey]
    public DateTime Start
    {
      get { return _start; }
      set { _start = value; }
    }
    /// <summary>
    /// Catalogiz.LastScan is the maximum of this value across a catalogiz's scans.
    /// </summary>
    public DateTime Finish
    {
      get { return _finish; }
      set { _finish = value; }
    }
    public int FileCount
    {
      get { return _fileCount; }
      set { _fileCount = value; }
    }
  }
}
