/*
 * Wraps one Mono.Data.Sqlite connection with object mapping. TableMapping, obtained through
 * Mapping.Instance, supplies table names, columns and SQL text. Every command passes through
 * CreateCommand, which converts values with ToDb, and Run, which turns engine errors into
 * SQLiteException. Insert, Update, Delete and Find build SQL from the mapping with ? parameters,
 * and Query maps result columns back to properties by name. RunInTransaction nests by tracking
 * depth in a field of this object. Dispose closes the connection once and then raises
 * ConnectionClosed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Misarel.Orm.Sql;
using Misarel.Utils;
using Mono.Data.Sqlite;

namespace SQLite
{
    /// <summary>
    /// A connection to the database file over Mono.Data.Sqlite, with foreign keys on and a busy
    /// timeout, so that connections of other threads wait for one another.
    /// </summary>
    public class SQLiteConnection : IDisposable
    {
        private readonly SqliteConnection _connection;
        private int _transactionDepth;
        private bool _disposed;

        public event EventHandler ConnectionClosed;

        public SQLiteConnection(string databasePath)
        {
            _connection = new SqliteConnection("Data Source=" + databasePath + ";Version=3");
            _connection.Open();
            Execute("pragma foreign_keys = on");
            // A locked database is waited on for up to 60000 ms, one minute, before the busy error
            // is raised.
            Execute("pragma busy_timeout = 60000");
        }

        /// <summary>
        /// Turns the engine's errors into SQLiteException, and a failed unique or primary key into
        /// UniqueConstraintSQLiteException.
        /// </summary>
        private static T Run<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (SqliteException e)
            {
                // The unique case is detected only by its message text; every other engine error
                // becomes a plain SQLiteException.
                if (e.Message.IndexOf("UNIQUE constraint failed", StringComparison.OrdinalIgnoreCase) >= 0)
                    throw new UniqueConstraintSQLiteException(e.Message, e);
                throw new SQLiteException(e.Message, e);
            }
        }

        private SqliteCommand CreateCommand(string sql, IEnumerable<object> args)
        {
            var cmd = _connection.CreateCommand();
            cmd.CommandText = sql;
            foreach (var arg in args)
                cmd.Parameters.Add(new SqliteParameter { Value = TableMapping.ToDb(arg) });
            return cmd;
        }

        public int Execute(string sql, params object[] args)
        {
            using (var cmd = CreateCommand(sql, args))
                return Run(() => cmd.ExecuteNonQuery());
        }

        internal object ExecuteScalar(string sql, params object[] args)
        {
            using (var cmd = CreateCommand(sql, args))
                return Run(() => cmd.ExecuteScalar());
        }

        /// <summary>
        /// Reads the rows one by one while enumerated; result columns are matched to properties by name.
        /// </summary>
        internal IEnumerable<T> Query<T>(string sql, params object[] args)
        {
            var map = Mapping.Instance.GetMapping(typeof(T));
            // As an iterator, nothing here runs before the first MoveNext. The command and reader
            // stay open until the enumeration finishes or is disposed.
            using (var cmd = CreateCommand(sql, args))
            using (var reader = Run(() => cmd.ExecuteReader()))
            {
                // A result column with no matching property maps to null and is skipped below, so
                // extra result columns do no harm.
                var columns = Enumerable.Range(0, reader.FieldCount).Select(i => map.FindColumn(reader.GetName(i))).ToArray();
                while (Run(() => reader.Read()))
                {
                    // The true flag allows a non-public parameterless constructor.
                    var obj = (T)Activator.CreateInstance(typeof(T), true);
                    for (var i = 0; i < columns.Length; i++)
                        if (columns[i] != null)
                            columns[i].SetValue(obj, reader.GetValue(i));
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Creates the table and its indexes, if they are not there yet.
        /// </summary>
        public void CreateTable<T>()
        {
            var map = Mapping.Instance.GetMapping(typeof(T));
            Execute(map.GetCreateTableSql());
            foreach (var sql in map.GetCreateIndexSql())
                Execute(sql);
        }

        public TableQuery<T> Table<T>()
        {
            return new TableQuery<T>(this);
        }

        /// <summary>
        /// An [AutoIncrement] key is left out while it is 0 and set from the new row afterwards.
        /// </summary>
        public int Insert(object obj, string extra)
        {
            var map = Mapping.Instance.GetMapping(obj.GetType());
            var auto = map.AutoIncrement;
            // For example, a new entity whose key is 0 is inserted without its key column, so
            // SQLite assigns the rowid. A nonzero key is inserted as given.
            var columns = map.Columns.Where(c => c != auto || Convert.ToInt64(c.GetValue(obj)) != 0).ToArray();
            // extra is written between insert and into, for example or ignore.
            var count = Execute(string.Format("insert {0} into {1} ({2}) values ({3})", extra, TableMapping.Quote(map.TableName),
                string.Join(", ", columns.Select(c => TableMapping.Quote(c.Name))), string.Join(", ", columns.Select(c => "?"))),
                columns.Select(c => c.GetValue(obj)).ToArray());
            // An ignored insert returns 0, so the key stays 0 instead of taking an unrelated last
            // rowid.
            if (count > 0 && auto != null && !columns.Contains(auto))
                auto.SetValue(obj, ExecuteScalar("select last_insert_rowid()"));
            return count;
        }

        public int InsertAll(IEnumerable objects, string extra)
        {
            var count = 0;
            // All inserts share one transaction, or a savepoint when nested, so any failure rolls
            // back every insert of this call and rethrows.
            RunInTransaction(() =>
            {
                foreach (var obj in objects)
                    count += Insert(obj, extra);
            });
            return count;
        }

        private static string KeyWhere(TableMapping map)
        {
            // Every key column is joined with and, in PrimaryKeys order; a type with no primary
            // key yields an empty where clause.
            return string.Join(" and ", map.PrimaryKeys.Select(c => TableMapping.Quote(c.Name) + " = ?"));
        }

        /// <summary>
        /// Finds the row by its primary key, of one column or several.
        /// </summary>
        public int Update(object obj, string extra)
        {
            var map = Mapping.Instance.GetMapping(obj.GetType());
            // Key columns are only matched, never set, and NoUpdate columns are left alone. If
            // nothing remains to set, no statement runs and 0 is returned.
            var columns = map.Columns.Where(c => !c.IsPrimaryKey && !c.NoUpdate).ToArray();
            if (!columns.Any())
                return 0;
            return Execute(string.Format("update {0} {1} set {2} where {3}", extra, TableMapping.Quote(map.TableName),
                string.Join(", ", columns.Select(c => TableMapping.Quote(c.Name) + " = ?")), KeyWhere(map)),
                columns.Concat(map.PrimaryKeys).Select(c => c.GetValue(obj)).ToArray());
        }

        public int Delete(object obj)
        {
            var map = Mapping.Instance.GetMapping(obj.GetType());
            return Execute(string.Format("delete from {0} where {1}", TableMapping.Quote(map.TableName), KeyWhere(map)),
                map.PrimaryKeys.Select(c => c.GetValue(obj)).ToArray());
        }

        public T Find<T>(object primaryKey)
        {
            var map = Mapping.Instance.GetMapping(typeof(T));
            // The query reads through Query and takes the first row, so a missing key gives
            // default(T), which is null for classes.
            return Query<T>(map.GetSelectCommandText(null, null) + " where " + KeyWhere(map), primaryKey).FirstOrDefault();
        }

        public T Find<T>(Expression<Func<T, bool>> predicate)
        {
            return Table<T>().FirstOrDefault(predicate);
        }

        /// <summary>
        /// The outermost call begins an immediate transaction, a nested one a savepoint; an
        /// exception rolls that level back and is rethrown.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            var depth = _transactionDepth;
            // Depth 1, for example, uses savepoint sp1, so each nesting level has its own name.
            var savepoint = "sp" + depth;
            // begin immediate takes the write lock at once, so a second writer waits here under
            // busy_timeout rather than failing at its first write.
            Execute(depth == 0 ? "begin immediate" : "savepoint " + savepoint);
            _transactionDepth++;
            try
            {
                action();
                Execute(depth == 0 ? "commit" : "release " + savepoint);
            }
            catch
            {
                if (depth == 0)
                    Execute("rollback");
                else
                {
                    // Rolling back to a savepoint leaves it open, so it is released afterwards to
                    // restore the outer transaction.
                    Execute("rollback to " + savepoint);
                    Execute("release " + savepoint);
                }
                throw;
            }
            finally
            {
                // The depth is restored after either a commit or a rollback, so the next call at
                // this level reuses the same depth and savepoint name.
                _transactionDepth = depth;
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _connection.Dispose();
            // Raised only by the first Dispose call.
            ConnectionClosed.Raise(this);
        }
    }
}
