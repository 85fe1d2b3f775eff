// Stand-in for UniRx's ReactiveCollection<T> and ReactiveDictionary<TKey, TValue>: collections
// that publish their additions, removals and count changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    public struct CollectionAddEvent<T>
    {
        public CollectionAddEvent(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>
    /// UniRx's remove and add events also carry the item's Index, and the remove event carries its
    /// Value. Here the remove event is empty and the add event has only the value.
    /// </summary>
    public struct CollectionRemoveEvent<T>
    {
    }

    public struct DictionaryAddEvent<TKey, TValue>
    {
        public DictionaryAddEvent(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; }
        public TValue Value { get; }
    }

    [Serializable]
    public class ReactiveCollection<T> : Collection<T>
    {
        readonly Subject<CollectionAddEvent<T>> added = new Subject<CollectionAddEvent<T>>();
        readonly Subject<CollectionRemoveEvent<T>> removed = new Subject<CollectionRemoveEvent<T>>();
        readonly Subject<int> countChanged = new Subject<int>();

        public ReactiveCollection()
        {
        }

        public ReactiveCollection(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Items.Add(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            added.OnNext(new CollectionAddEvent<T>(item));
            countChanged.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            removed.OnNext(new CollectionRemoveEvent<T>());
            countChanged.OnNext(Count);
        }

        /// <summary>
        /// UniRx also signals ObserveReset on clear and publishes replace and move events. This
        /// stub has neither.
        /// </summary>
        protected override void ClearItems()
        {
            int before = Count;
            base.ClearItems();
            if (before > 0)
            {
                countChanged.OnNext(0);
            }
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() => added;
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() => removed;
        public IObservable<int> ObserveCountChanged() => countChanged;
    }

    public class ReactiveDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        readonly Dictionary<TKey, TValue> inner = new Dictionary<TKey, TValue>();
        readonly Subject<DictionaryAddEvent<TKey, TValue>> added = new Subject<DictionaryAddEvent<TKey, TValue>>();

        public void Add(TKey key, TValue value)
        {
            inner.Add(key, value);
            added.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
        }

        public bool TryGetValue(TKey key, out TValue value) => inner.TryGetValue(key, out value);
        /// <summary>
        /// Clear publishes nothing here. UniRx's ReactiveDictionary reports a reset and, if it held
        /// items, a count change.
        /// </summary>
        public void Clear() => inner.Clear();
        public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd() => added;
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => inner.GetEnumerator();
    }

    public static partial class Observable
    {
        public static ReactiveCollection<T> ToReactiveCollection<T>(this IEnumerable<T> source)
        {
            return new ReactiveCollection<T>(source);
        }
    }
}
