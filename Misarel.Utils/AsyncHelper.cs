/*
 * Runs an action asynchronously after an optional delay in milliseconds and returns the wrapper's
 * IAsyncResult.
 */
namespace Misarel.Utils
{
    using System;
    using System.Threading;

    public static class AsyncHelper
    {
        /// <summary>
        /// Экстеншен Асинхронного запуска 
        /// </summary>
        /// <param name="action">Операция</param>
        public static IAsyncResult StartAsync(this Action action, int sleep = 0)
        {
            // A null action still waits out the delay, then does nothing.
            Action a = () =>
            {
                Thread.Sleep(sleep);
                if (action != null) action();
             };
            return a.BeginInvoke(null, null);
        }
    }
}
