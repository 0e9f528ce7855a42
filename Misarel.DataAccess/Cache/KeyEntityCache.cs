/*
 * Keeps a thread-safe in-memory map from entity Id to entity, and stamps each entry with its
 * caching time through ICacheData. Lookups by one or many ids call a resolver the caller passes in
 * for keys not held, then store what it returns. Writes and removals, by id or by predicate, keep
 * the map in step with the caller's changes. RemoveByTime sweeps out entries whose IsExpired
 * reports true, and Reload swaps the whole map for a fresh set.
 */
#region using

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Misarel.Entities.Base;


#endregion

namespace Misarel.DataAccess.Cache
{
    internal class KeyEntityCache<K, T>
        where K : IEquatable<K>
        where T : KeyEntity<K>
    {
        /// <summary>
        /// Set while a sweep runs, so a call that arrives meanwhile returns without starting a
        /// second sweep.
        /// </summary>
        private bool _removing = false;

        /// <summary>
        /// Keyed by entity Id; lookups never store a null value.
        /// </summary>
        private ConcurrentDictionary<K, T> _cash = new ConcurrentDictionary<K, T>();

        internal void RemoveByTime()
        {
            if (!_removing)
            {
                _removing = true;
                try
                {
                    var cash = _cash;
                    // Keys are copied to an array before any removal starts. Every stored value
                    // must implement ICacheData, or the cast throws InvalidCastException.
                    Remove(cash.Where(kv => ((ICacheData)kv.Value).IsExpired()).Select(kv => kv.Key).ToArray());
                }
                finally
                {
                    _removing = false;
                }
                    
            }
        }


        private T SetCashDate(T e)
        {
            // A null entity passes through unstamped.
            if (e != null)
                ((ICacheData) e).CacheCreateTime = System.DateTime.Now;

            return e;
        }

        public T GetById(K id, Func<K, T> resolver)
        {
            // The resolver may return null; that is returned and not stored, so the cache holds
            // no nulls and a later call asks the resolver again.
            T ret;
            if (!_cash.TryGetValue(id, out ret) && (ret = resolver(id)) != null)
                ret = _cash.GetOrAdd(id, SetCashDate(ret));
            return ret;
        }

        public IEnumerable<T> GetByIds(IEnumerable<K> ids, Func<IEnumerable<K>, IEnumerable<T>> resolver)
        {
            
            // Distinct is needed because ToDictionary throws on a repeated key; each id maps to
            // its cached entity or to null. Example: ids 1,2,2,3 with only 1 cached give {1:e1,
            // 2:null, 3:null}.
            var res = ids.Distinct().ToDictionary(k => k, k =>
                                                              {
                                                                  T v;
                                                                  _cash.TryGetValue(k, out v);
                                                                  return v;
                                                              });

            // Only the null-valued keys, here 2 and 3, go to the resolver, which is called even
            // when that list is empty. If it returns just e2, the result is e1 then e2, and id 3
            // is left out.
            var dbRet = resolver(res.Where(kv => kv.Value == null).Select(kv => kv.Key)).ToList();
            dbRet.ForEach(AddOrUpdate);

            return res.Select(kv => kv.Value).Where(v => v != null).Concat(dbRet);
        }

        public void Remove(params K[] ids)
        {
            // A repeated id is removed once; ids not held are ignored.
            ids.Distinct().ToList().ForEach(i =>
                                             {
                                                 T ret;
                                                 _cash.TryRemove(i, out ret);
                                             });
        }

        public void Remove(Expression<Func<T, bool>> expression)
        {
            // The predicate runs in memory on cached values, and matches are listed before any
            // removal.
            var exprMethod = expression.Compile();

            _cash.Where(c => exprMethod(c.Value)).ToList().ForEach(c =>
                                                                   {
                                                                       T ret;
                                                                        _cash.TryRemove(c.Key, out ret);
                                                                   });
        }

        public void AddOrUpdate(T entity)
        {
            // A fresh entry and a replaced one are both stamped with the current time.
            _cash.AddOrUpdate(entity.Id, SetCashDate(entity), (i, e) => entity);
        }

        public void Clear()
        {
            _cash.Clear();
        }


        public int Reload(IEnumerable<T> data)
        {
            // Replaces the map rather than filling the old one, so these entries are not stamped
            // here and keep whatever CacheCreateTime they carry. A repeated Id in data makes
            // ToDictionary throw and leaves the old map in place.
            _cash = new ConcurrentDictionary<K, T>(data.ToDictionary(d => d.Id));
            return _cash.Count();
        }


        public T GetByExpressionFirst(Func<T, bool> expression)
        {
            // Scans values in the dictionary's own order without checking expiry, and returns null
            // when nothing matches.
            return _cash.Values.FirstOrDefault(expression);
        }
    }
}
