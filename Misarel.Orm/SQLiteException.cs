/*
 * Exceptions for database errors. The unique-constraint subclass lets callers catch duplicate keys
 * apart from other failures.
 */
using System;

namespace SQLite
{
    public class SQLiteException : Exception
    {
        public SQLiteException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// A unique or primary key constraint failed.
    /// </summary>
    public class UniqueConstraintSQLiteException : SQLiteException
    {
        public UniqueConstraintSQLiteException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
