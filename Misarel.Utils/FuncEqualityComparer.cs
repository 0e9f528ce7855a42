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
            // The default comparer takes null keys: two nulls are equal.
            return EqualityComparer<R>.Default.Equals(EqualFunc(x), EqualFunc(y));
        }

        /// <summary>
        /// Хеш код
        /// </summary>
        public virtual int GetHashCode(T obj)
        {
            // Hash must come from the same key as Equals so equal items land in the same bucket;
            // a null key hashes to 0.
            return EqualityComparer<R>.Default.GetHashCode(EqualFunc(obj));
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
            return EqualFunc(x, y);
        }

        /// <summary>
        /// Хеш код
        /// </summary>
        public virtual int GetHashCode(T obj)
        {
            // EqualFunc gives no key to hash, so every item hashes alike and hash-based
            // collections compare by EqualFunc alone.
            return 0;
        }
    }

}
