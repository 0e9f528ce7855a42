/*
 * Caches TableMapping objects by type in a process-wide, thread-safe dictionary, so the reflection
 * work is reused instead of repeated.
 */
using System;
using System.Collections.Concurrent;
using SQLite;

namespace Misarel.Orm.Sql
{
    /// <summary>
    /// One TableMapping per type, built once.
    /// </summary>
    public class Mapping
    {
        public static readonly Mapping Instance = new Mapping();

        private readonly ConcurrentDictionary<Type, TableMapping> _mappings = new ConcurrentDictionary<Type, TableMapping>();

        public TableMapping GetMapping(Type type)
        {
            // In a race, GetOrAdd may build a mapping twice, but it stores and returns only one.
            return _mappings.GetOrAdd(type, t => new TableMapping(t));
        }

        public TableMapping GetMapping<T>()
        {
            return GetMapping(typeof(T));
        }
    }
}
