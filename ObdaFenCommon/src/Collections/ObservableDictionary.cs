/*
 * Dictionary that raises CollectionChanged for each write so that bound views can update. Add,
 * Remove, the indexer setter and Clear change an inner Dictionary under a private lock. After the
 * lock is released, each of them raises the event on the Dispatcher of the thread that created the
 * object, and Invoke makes the caller wait until the handlers finish. Reads go to the inner
 * dictionary without the lock. The events carry values only, with no keys or indices.
 */
namespace ObdaFen.Common.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// The DependencyObject base supplies the Dispatcher used for notifications, which is tied to
    /// the creating thread.
    /// </summary>
    public class ObservableDictionary<TKey, YValue> : DependencyObject, INotifyCollectionChanged, IDictionary<TKey, YValue>
    {
        private Dictionary<TKey, YValue> mDictionary;

        private object mSyncRoot;

        public ICollection<TKey> Keys
        {
            get
            {
                return mDictionary.Keys;
            }
        }

        public ICollection<YValue> Values
        {
            get
            {
                return mDictionary.Values;
            }
        }

        public YValue this[TKey key]
        {
            get
            {
                // A missing key throws KeyNotFoundException.
                return mDictionary[key];
            }

            set
            {
                YValue oldValue;
                lock (mSyncRoot)
                {
                    // The old value is read first, so setting a key that is not present throws
                    // KeyNotFoundException instead of adding it; Add is the way to insert new
                    // keys.
                    oldValue = mDictionary[key];
                    mDictionary[key] = value;
                }

                if (CollectionChanged != null)
                {
                    // Invoke blocks until the handler has run on the dispatcher thread; the
                    // Replace event passes the new value, then the old one.
                    this.Dispatcher.Invoke(new Action<YValue, YValue>((val, oldVal) =>
                    {
                        CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, val, oldVal));
                    }), value, oldValue);
                }
            }
        }

        public Int32 Count
        {
            get
            {
                return mDictionary.Count;
            }
        }

        public Boolean IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public ObservableDictionary()
            : base()
        {
            mDictionary = new Dictionary<TKey, YValue>();
            mSyncRoot = new object();
        }

        public void Add(TKey key, YValue value)
        {
            lock (mSyncRoot)
            {
                // A duplicate key throws ArgumentException here, before any notification.
                mDictionary.Add(key, value);
            }

            if (CollectionChanged != null)
            {
                this.Dispatcher.Invoke(new Action<YValue>((val) =>
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, val));
                }), value);
            }
        }

        public Boolean ContainsKey(TKey key)
        {
            return mDictionary.ContainsKey(key);
        }

        public Boolean Remove(TKey key)
        {
            Boolean removed;
            YValue value;
            lock (mSyncRoot)
            {
                // A missing key returns false with no event; the value is fetched first so the
                // Remove event can carry it.
                if (!mDictionary.TryGetValue(key, out value))
                {
                    return false;
                }
                removed = mDictionary.Remove(key);
            }

            if (CollectionChanged != null)
            {
                this.Dispatcher.Invoke(new Action<YValue>((val) =>
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, val));
                }), value);
            }

            return removed;
        }

        public Boolean TryGetValue(TKey key, out YValue value)
        {
            return mDictionary.TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<TKey, YValue> item)
        {
            // Forwards to the key-based Add, so the same duplicate-key rule and Add event apply.
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            lock (mSyncRoot)
            {
                mDictionary.Clear();
            }

            if (CollectionChanged != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Reset carries no items; listeners must re-read the whole dictionary.
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }));
            }
        }

        public Boolean Contains(KeyValuePair<TKey, YValue> item)
        {
            return mDictionary.ContainsKey(item.Key);
        }

        public void CopyTo(KeyValuePair<TKey, YValue>[] array, Int32 arrayIndex)
        {
            lock (mSyncRoot)
            {
                // Entries are written from arrayIndex onward in enumeration order; an array that
                // is too short throws IndexOutOfRangeException partway through the copy.
                for (Int32 i = 0; i < Count; i++)
                {
                    array[arrayIndex + i] = mDictionary.ElementAt(i);
                }
            }
        }

        public Boolean Remove(KeyValuePair<TKey, YValue> item)
        {
            return Remove(item.Key);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerator<KeyValuePair<TKey, YValue>> GetEnumerator()
        {
            // Enumerates the inner dictionary directly, outside the lock.
            return mDictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
