using SQLite;

namespace Misarel.Orm.Common
{
    /// <summary>
    /// Ids kept in a temporary table of the connection.
    /// </summary>
    [DbTable(null, "TemporaryId", true)]
    public class TemporaryId
    {
        [PrimaryKey]
        public int Id { get; set; }
    }
}
