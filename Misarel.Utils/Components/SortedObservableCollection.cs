/*
 * Keeps an ObservableCollection ordered by GretterFunction on every insert and ignores the
 * requested index. The last inserted item and its position serve as a hint: a new item not smaller
 * than that item is searched for from that position. Removing, replacing or clearing resets the
 * hint, and Resort reorders everything after the comparison changes.
 */
namespace Misarel.Utils.Components
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        private T lastItem;

        int lastIndex = 0;

        public Comparison<T> GretterFunction { get; set; }

        protected override void InsertItem(int index, T item)
        {
            if (this.GretterFunction == null)
                throw new ArgumentException("Не установлена функция сортировки", "GretterFunction");

            index = (this.lastItem != null && this.GretterFunction(item, this.lastItem) >= 0) ? lastIndex : 0;
            var count = Count;
            // Inserts before the first item that the new one does not exceed, or else at the end:
            // with [1,3,5] and last item 3 at index 1, inserting 4 scans from 1 and lands at 2.
            for (int i = index; i < count; ++i)
            {
                var current = this[i];
                if (this.GretterFunction(item, current) <= 0)
                {
                    count = i;
                    break;
                }
            }
            lastIndex = count;
            this.lastItem = item;
            base.InsertItem(count, item);
        }

        private void ReInit()
        {
            this.lastIndex = 0;
            this.lastItem = default(T);
        }

        protected override void ClearItems()
        {
            this.ReInit();
            base.ClearItems();
        }

        protected override void RemoveItem(int index)
        {
            this.ReInit();
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            this.ReInit();
            base.SetItem(index, item);
        }

        public void Resort()
        {
            this.ReInit();
            var list = this.ToList();
            // List.Sort is unstable, so equal items may change order, and re-adding the sorted
            // list hits the hint each time.
            list.Sort(this.GretterFunction);
            this.Clear();
            list.ForEach(i => this.Add(i));
        }
    }
}
