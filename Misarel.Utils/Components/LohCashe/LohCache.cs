/*
 * Keeps a generational cache: a list of sorted dictionaries, newest first, capped at
 * GenerationsQuantity. Lookups search from newest to oldest, copy hits into the newest generation
 * and compute misses with the supplied function. Each NextGenerations call ages the cache, so an
 * entry that is not read within that many calls is dropped.
 */
namespace Misarel.Utils.Components.LohCashe
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class LohCache<K, V>
        where K : IComparable
        where V : class
    {
        public int GenerationsQuantity { get; set; }
        private List<SortedDictionary<K, V>> generations;

        public LohCache()
        {
            this.GenerationsQuantity = 3;
            this.NextGenerations();
        }

        public void NextGenerations()
        {
            if (this.generations == null) this.generations = new List<SortedDictionary<K, V>>();
            this.generations.Insert(0, new SortedDictionary<K, V>());
            // With a quantity of 3, the fourth call discards the oldest generation, and a changed
            // quantity applies from the next call.
            this.generations = this.generations.Take(this.GenerationsQuantity).ToList();
        }

        public V GetOrAddValue(K key, Func<K, V> funcValue)
        {
            V value = null;
            int i = 0;
            foreach (var oneGeneration in this.generations)
            {
                if (oneGeneration.TryGetValue(key, out value))
                {
                    if (i > 0)
                    {
                        // The older copy stays in place until its generation ages out.
                        this.generations[0][key] = value;
                    }
                    return value;
                }
                ++i;
            }

            value = funcValue(key);
            this.generations[0][key] = value;
            return value;
        }
    }
}
