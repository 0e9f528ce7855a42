/*
 * Collects SQL text and positional bindings and runs the query through the connection's Query,
 * either lazily or into a list.
 */
using System.Collections.Generic;
using System.Linq;

namespace SQLite
{
    public class SQLiteCommand
    {
        private readonly SQLiteConnection _connection;
        private readonly List<object> _bindings = new List<object>();

        public SQLiteCommand(SQLiteConnection connection)
        {
            _connection = connection;
        }

        public string CommandText { get; set; }

        /// <summary>
        /// Values are bound in the order of the ? marks.
        /// </summary>
        public void Bind(object value)
        {
            _bindings.Add(value);
        }

        public List<T> ExecuteQuery<T>()
        {
            return ExecuteDeferredQuery<T>().ToList();
        }

        public IEnumerable<T> ExecuteDeferredQuery<T>()
        {
            // The bindings are copied to an array at call time, so later Bind calls do not affect
            // a query already started.
            return _connection.Query<T>(CommandText, _bindings.ToArray());
        }
    }
}
