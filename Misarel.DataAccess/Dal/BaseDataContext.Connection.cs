/*
 * Keeps one lazily created SQLite connection per thread and runs callers' work inside transactions
 * on it, turning SQLite errors into the data layer's own exception types. The Connection property
 * creates the connection on first use and subscribes to its close event, so a closed connection is
 * dropped and rebuilt on the next access. Dispose releases the connection only when this instance
 * created it. The generic RunInTransaction passes its function's result out through the
 * non-generic one.
 */
using System;

using Misarel.Entities;

using SQLite;

namespace Misarel.DataAccess.Dal
{
    /// <summary>
    /// <para>Basis geçiş türü</para>
    /// </summary>
    public abstract class BaseDataContext : IDataContext, IDisposable
    {
        // Connection statik olarak tutuldu thread'e özel veritabanı dosyasına tek bir handle ile işlem yapılması sağlandı.
        // _lockObj ile lock uygulandı.

        [ThreadStatic]
        static SQLiteConnection _connection;
        /// <summary>
        /// Each thread sees its own _connection because the field is ThreadStatic, while the shared
        /// lock serializes creation; the instance that creates the connection marks itself as owner
        /// for Dispose.
        /// </summary>
        protected SQLiteConnection Connection
        {
            get
            {
                lock (_lockObj)
                {
                    if (_connection == null)
                    {
                        _needDisposeConnection = true;
                        _connection = ConnectionHelper.CreateConnection();
                        _connection.ConnectionClosed += _connection_ConnectionClosed;
                    }
                }
                return _connection;
            }
        }

        /// <summary>
        /// Unsubscribes only when the sender is this thread's current connection, then clears the
        /// field so the next Connection access builds a new one.
        /// </summary>
        void _connection_ConnectionClosed(object sender, EventArgs e)
        {
            if (sender == _connection)
                _connection.ConnectionClosed -= _connection_ConnectionClosed;
            _connection = null;
        }

        private bool _needDisposeConnection;

        private static readonly Object _lockObj = new Object();

        /// <summary>
        /// <para>Geçiş oturumu başlatılır</para>
        /// </summary>
        public void RunInTransaction(Action action)
        {
            if (action == null)
                return;

            try
            {
                Connection.RunInTransaction(action);
            }
            catch (UniqueConstraintSQLiteException ex)
            {
                // Unique-constraint failures become UniqueConstraintException and other SQLite
                // errors become DataException, with the original exception passed along.
                throw new UniqueConstraintException(null, ex);
            }
            catch (SQLiteException ex)
            {
                throw new DataException(null, ex);
            }
            catch (AccessViolationException)
            {
                // Reading Connection again creates a new connection whenever the field has been
                // cleared, for example by the close handler; the original exception is then
                // rethrown unchanged.
                Connection.Dispose(); // recreate connection
                var connection = Connection;
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// <para>Geçiş oturumu başlatılır</para>
        /// </summary>
        public T RunInTransaction<T>(Func<T> func)
        {
            // A null func returns default(T), for example 0 for int; otherwise the lambda stores
            // the function's value in ret inside the transaction.
            T ret = default(T);
            if (func != null)
                RunInTransaction(() => { ret = func(); });
            return ret;
        }

        /// <summary>
        /// <para>Kaynakları temizleyen sonlandırıcı metod</para>
        /// </summary>
        ~BaseDataContext()
        {
            Dispose(false);
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        /// <summary>
        /// <para>Kullanılan kaynakları serbest bırakır</para>
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Marks the instance disposed even when there is nothing to release; only an instance
            // that created the connection disposes and clears it.
            IsDisposed = true;
            if (_needDisposeConnection && _connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        /// <summary>
        /// <para>Bu instractaki kullanılan tüm kaynkları döndürülmesi için</para>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
