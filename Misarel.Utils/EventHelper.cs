using System;

namespace Misarel.Utils
{
    public static class EventHelper
    {
        /// <summary>
        /// Вызывает событие. Если обработчик события <paramref name="handler"/> содержит (null), ничего не происходит.
        /// </summary>
        public static void Raise(this EventHandler handler, object sender, EventArgs e = null)
        {
            // Copying to a local first means a handler removed on another thread between the null
            // check and the call cannot cause a NullReferenceException.
            var tmpHandler = handler;
            if (tmpHandler != null)
                tmpHandler(sender, e ?? EventArgs.Empty);
        }

        /// <summary>
        /// Вызывает событие. Если обработчик события <paramref name="handler"/> содержит (null), ничего не происходит.
        /// </summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            var tmpHandler = handler;
            if (tmpHandler != null)
                tmpHandler(sender, e);
        }

    }
}
