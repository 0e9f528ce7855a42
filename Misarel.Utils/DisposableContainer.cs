namespace Misarel.Utils
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;

    /// <summary>
    /// Класс контейнер уничтожаемых объектов
    /// </summary>
    public class DisposableContainer : IDisposable
    {
        #region fields

        /// <summary>
        /// Объекты для уничтожения
        /// </summary>
        private readonly ConcurrentDictionary<Type, IDisposable> _disposableObjects = new ConcurrentDictionary<Type, IDisposable>();

        #endregion

        #region methods

        /// <summary>
        /// Возвращает объкт по типу или создает и добавляет в список объектов для уничтожения
        /// </summary>
        /// <typeparam name="T">Тип объекта</typeparam>
        /// <returns>Объект типа</returns>
        protected T GetObject<T>()
            where T : class, IDisposable, new()
        {
            // One instance per type: a second request for the same T returns the first object, and
            // the factory may run more than once under contention.
            return _disposableObjects.GetOrAdd(typeof(T), t => new T()) as T;
        }

        /// <summary>
        /// Уничтоение всех добавленных объектов
        /// </summary>
        public void Dispose()
        {
            // Snapshot and clear before disposing so objects requested during disposal go into a
            // new set rather than this one.
            var list = _disposableObjects.Select(k=>k.Value).ToList();
            _disposableObjects.Clear();
            list
                .ForEach(o => o.Dispose());
        }

        #endregion
    }
}
