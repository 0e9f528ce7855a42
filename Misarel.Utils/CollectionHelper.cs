namespace Misarel.Utils
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public static class CollectionHelper
    {
        /// <summary>
        /// Если колеекция пуста
        /// </summary>
        public static bool IsNullOrEmpty(this ICollection collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary>
        /// Разделяет коллекцию
        /// </summary>
        /// <typeparam name="T">Тип объекта</typeparam>
        /// <param name="source">Коллекция</param>
        /// <param name="number">Размер</param>
        /// <returns>Коллекция коллекций</returns>
        public static IEnumerable<IEnumerable<T>> DivideEnumerable<T>(this IEnumerable<T> source, int number)
        {
            // Each enumeration numbers the elements afresh, so chunks are consecutive: 7 items
            // with number 3 give sizes 3, 3, 1. A zero number throws on division.
            return source.Select((t, index) => new { t, index }).GroupBy(x => x.index / number, x => x.t);
        }

        /// <summary>
        /// Проверка, что моежт быть значением
        /// </summary>
        /// <typeparam name="T">Тип</typeparam>
        /// <param name="value">Значение</param>
        /// <param name="array">Массив значений</param>
        /// <returns>Вхождение</returns>
        public static bool In<T>(this T value, params T[] array)
        {
            // A null array counts as empty, so the result is false.
            return (array ?? new T[0]).Contains(value);
        }
    }
}
