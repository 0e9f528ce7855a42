namespace Misarel.Orm
{
    /// <summary>
    /// SQLite's conflict resolution, written as "or Ignore" after insert or update.
    /// </summary>
    public enum ConflictClause
    {
        Abort,
        Ignore,
        Replace,
    }
}
