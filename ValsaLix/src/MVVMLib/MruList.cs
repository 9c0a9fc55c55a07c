using System;
using System.Collections;
using System.Collections.Generic;

namespace ValsaLix.MVVMLib
{
    /// <summary>
    /// Most-recently-used list: the latest item first, each item once, at most Capacity items.
    /// </summary>
    public class MruList<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly IEqualityComparer<T> comparer;

        public MruList(int capacity)
            : this(capacity, EqualityComparer<T>.Default)
        {
        }

        public MruList(int capacity, IEqualityComparer<T> comparer)
        {
            if (capacity < 1)
            {
                throw new ArgumentOutOfRangeException("capacity");
            }

            Capacity = capacity;
            this.comparer = comparer;
        }

        /// <summary>
        /// Raised after every change of the list.
        /// </summary>
        public event EventHandler ListChanged;

        public int Capacity { get; private set; }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Index 0 is the most recent item.
        /// </summary>
        public T this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Puts the item first. An equal item already in the list moves to the front; when the list
        /// is full, the least recent item drops out.
        /// </summary>
        public void Add(T item)
        {
            int index = IndexOf(item);
            if (index >= 0)
            {
                items.RemoveAt(index);
            }

            items.Insert(0, item);
            if (items.Count > Capacity)
            {
                items.RemoveAt(items.Count - 1);
            }

            OnListChanged();
        }

        /// <summary>
        /// Returns false, and raises nothing, when no equal item is in the list.
        /// </summary>
        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            items.RemoveAt(index);
            OnListChanged();
            return true;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private int IndexOf(T item)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (comparer.Equals(items[i], item))
                {
                    return i;
                }
            }

            return -1;
        }

        private void OnListChanged()
        {
            var handler = ListChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
