namespace Misarel.Utils
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Класс Comparer по функции
    /// </summary>
    public class FuncEqualityComparer<T, R> : IEqualityComparer<T>
        where R : IEquatable<R>
    {
        /// <summary>
        /// Функцыя для сравнения
        /// </summary>
        protected readonly Func<T, R> EqualFunc;

        public FuncEqualityComparer(Func<T, R> equalFunc)
        {
            EqualFunc = equalFunc;
        }

        /// <summary>
        /// Сравнение
        /// </summary>
        public virtual bool Equals(T x, T y)
        {
            // Throws if the key function returns null for x, since Equals is called on the result.
            return EqualFunc(x).Equals(EqualFunc(y));
        }

        /// <summary>
        /// Хеш код
        /// </summary>
        public virtual int GetHashCode(T obj)
        {
            // Hash must come from the same key as Equals so equal items land in the same bucket.
            return EqualFunc(obj).GetHashCode();
        }
    }

    /// <summary>
    /// Класс Comparer по функции
    /// </summary>
    public class FuncEqualityComparer<T> : IEqualityComparer<T>
    {
        /// <summary>
        /// Функцыя для сравнения
        /// </summary>
        protected readonly Func<T, T, bool> EqualFunc;

        public FuncEqualityComparer(Func<T, T, bool> equalFunc)
        {
            EqualFunc = equalFunc;
        }

        /// <summary>
        /// Сравнение
        /// </summary>
        public virtual bool Equals(T x, T y)
        {
            // Hash below ignores EqualFunc, so items that EqualFunc treats as equal but hash
            // differently are missed by hash-based collections.
            return EqualFunc(x, y);
        }

        /// <summary>
        /// Хеш код
        /// </summary>
        public virtual int GetHashCode(T obj)
        {
            // Null maps to 0 so null items can be hashed.
            return obj == null ? 0 : obj.GetHashCode();
        }
    }

}
