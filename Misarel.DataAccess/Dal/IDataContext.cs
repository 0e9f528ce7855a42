/*
 * Declares a disposable data context that runs an action in a transaction.
 */
using System;

namespace Misarel.DataAccess.Dal
{
    public interface IDataContext : IDisposable
    {
        void RunInTransaction(Action action);
    }
}
