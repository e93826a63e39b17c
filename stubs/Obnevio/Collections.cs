// Stand-in for the vendor's Obnevio.Collections library: pair and triple holders, dictionary and list
// base classes over an internal store, and the property bag.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Obnevio.Collections
{
    [Serializable]
    public class Pair<T1, T2>
    {
        private T1 first;
        private T2 second;

        public Pair(T1 first, T2 second)
        {
            this.first = first;
            this.second = second;
        }

        public T1 First
        {
            get { return this.first; }
            set { this.first = value; }
        }

        public T2 Second
        {
            get { return this.second; }
            set { this.second = value; }
        }
    }

    [Serializable]
    public class Tuple<T1, T2, T3>
    {
        private readonly T1 first;
        private readonly T2 second;
        private readonly T3 third;

        public Tuple(T1 first, T2 second, T3 third)
        {
            this.first = first;
            this.second = second;
            this.third = third;
        }

        public T1 First
        {
            get { return this.first; }
        }

        public T2 Second
        {
            get { return this.second; }
        }

        public T3 Third
        {
            get { return this.third; }
        }
    }

    /// <summary>
    /// A dictionary whose entries live in the protected InternalStore, for subclasses that add typed
    /// members of their own.
    /// </summary>
    [Serializable]
    public abstract class DictionaryBase<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> internalStore = new Dictionary<TKey, TValue>();

        protected Dictionary<TKey, TValue> InternalStore
        {
            get { return this.internalStore; }
        }

        public int Count
        {
            get { return this.internalStore.Count; }
        }

        public ICollection<TKey> Keys
        {
            get { return this.internalStore.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return this.internalStore.Values; }
        }

        public TValue this[TKey key]
        {
            get { return this.internalStore[key]; }
            set { this.internalStore[key] = value; }
        }

        public void Add(TKey key, TValue value)
        {
            this.internalStore.Add(key, value);
        }

        public bool ContainsKey(TKey key)
        {
            return this.internalStore.ContainsKey(key);
        }

        public bool Remove(TKey key)
        {
            return this.internalStore.Remove(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return this.internalStore.TryGetValue(key, out value);
        }

        public void Clear()
        {
            this.internalStore.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return this.internalStore.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.internalStore.GetEnumerator();
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
        {
            get { return false; }
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)this.internalStore).Add(item);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)this.internalStore).Contains(item);
        }

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)this.internalStore).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)this.internalStore).Remove(item);
        }
    }

    /// <summary>
    /// A plain list (Collection&lt;T&gt;) for subclasses that add typed members of their own.
    /// </summary>
    [Serializable]
    public class ListBase<T> : Collection<T>
    {
    }

    /// <summary>
    /// Named values of any type.
    /// </summary>
    [Serializable]
    public class PropertyBag : Dictionary<string, object>
    {
        public PropertyBag()
        {
        }

        protected PropertyBag(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
