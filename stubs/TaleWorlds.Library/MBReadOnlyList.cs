// Stand-in for the engine's list that callers read and the engine fills.
using System.Collections;

namespace TaleWorlds.Library
{
    public class MBReadOnlyList<T> : IReadOnlyList<T>, ICollection<T>
    {
        private readonly List<T> _items;

        // An empty list, as a deserializer makes one before it fills it.
        public MBReadOnlyList()
        {
            _items = new List<T>();
        }

        public MBReadOnlyList(IEnumerable<T> items)
        {
            _items = new List<T>(items);
        }

        public int Count => _items.Count;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void RemoveAt(int index) => _items.RemoveAt(index);

        internal void Add(T item) => _items.Add(item);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // The collection a deserializer fills.
        bool ICollection<T>.IsReadOnly => false;

        void ICollection<T>.Add(T item) => _items.Add(item);

        void ICollection<T>.Clear() => _items.Clear();

        bool ICollection<T>.Contains(T item) => _items.Contains(item);

        void ICollection<T>.CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        bool ICollection<T>.Remove(T item) => _items.Remove(item);
    }
}
