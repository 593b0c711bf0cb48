/*
 * Implements the dictionary interface with two parallel lists, where a key and its value share the
 * same index and keep insertion order. Each lookup, removal and replacement finds the key with a
 * linear IndexOf and then uses that index in the value list, so the two lists must always change
 * together. Add does not reject a key that is already present; when keys repeat, lookups and
 * removals act on the first copy. In Constant or Geometric mode, Add also sets the lists' capacity
 * at fixed counts, and enumeration runs over a snapshot of the pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaFen.Core.Collections
{
    public class ExpandingCollection<TKey, TValue> : IDictionary<TKey, TValue>
    {
        public const int MINIMUM_CONSTANT_EXPANSION_RATIO = 100;
        public const int MINIMUM_GEOMETRIC_EXPANSION_RATIO = 2;
        public const int MAXIMUM_GEOMETRIC_EXPANSION_RATIO = 5;

        private List<TKey> mKeys;
        private List<TValue> mValues;
        /// <summary>
        /// With None, Add never sets a capacity and leaves all growth to List&lt;T&gt;.
        /// </summary>
        private ExpansionMode mMode = ExpansionMode.None;
        private int mExpansionRatio = MINIMUM_GEOMETRIC_EXPANSION_RATIO;
        /// <summary>
        /// Capacity reports this value, not the capacity of the backing lists.
        /// </summary>
        private int mCapacity = int.MaxValue;
        private bool mIsReadOnly = false;

        public ExpansionMode ExpansionMode { get { return mMode; } }
        public int Capacity { get { return mCapacity; } }
        public int ExpansionRatio { get { return mExpansionRatio; } }
        public int Count { get { return mKeys.Count; } }
        public bool IsReadOnly { get { return mIsReadOnly; } }
        public ICollection<TKey> Keys { get { return mKeys; } }
        public ICollection<TValue> Values { get { return mValues; } }

        public ExpandingCollection()
        {
            mValues = new List<TValue>();
            mKeys = new List<TKey>();
        }

        /// <summary>
        /// Chains to the default constructor and then replaces its lists with presized ones; a
        /// negative capacity throws ArgumentOutOfRangeException from List&lt;T&gt;.
        /// </summary>
        public ExpandingCollection(int capacity)
            : this()
        {
            mValues = new List<TValue>(capacity);
            mKeys = new List<TKey>(capacity);
        }

        /// <summary>
        /// Clamps the ratio according to the mode and presizes both lists to at least 100 entries.
        /// For None, the lists from the default constructor are kept, and both capacity and
        /// expansionRatio are ignored.
        /// </summary>
        public ExpandingCollection(ExpansionMode mode, int expansionRatio, int capacity)
            : this()
        {
            mMode = mode;
            if (mode == ExpansionMode.Constant)
            {
                mExpansionRatio = Math.Max(MINIMUM_CONSTANT_EXPANSION_RATIO, expansionRatio);
                mKeys = new List<TKey>(Math.Max(capacity, MINIMUM_CONSTANT_EXPANSION_RATIO));
                mValues = new List<TValue>(Math.Max(capacity, MINIMUM_CONSTANT_EXPANSION_RATIO));

            }
            else if (mode == ExpansionMode.Geometric)
            {
                // Keeps the ratio between 2 and 5: a requested 10 becomes 5 and a requested 1
                // becomes 2, while a capacity of 50 still gives lists sized for 100.
                mExpansionRatio = Math.Max(MINIMUM_GEOMETRIC_EXPANSION_RATIO, Math.Min(expansionRatio, MAXIMUM_GEOMETRIC_EXPANSION_RATIO));
                mKeys = new List<TKey>(Math.Max(capacity, MINIMUM_CONSTANT_EXPANSION_RATIO));
                mValues = new List<TValue>(Math.Max(capacity, MINIMUM_CONSTANT_EXPANSION_RATIO));
            }
        }

        #region IDictionary<TKey, TValue> Members

        public void Add(TKey key, TValue value)
        {
            // Check if the collection should expand the backing store
            switch (this.ExpansionMode)
            {
                case ExpansionMode.Constant:

                    // The check runs before the pair is added, so it sees the old count: with
                    // ratio 100, the add at Count 100 sets capacity to 200, and the add at Count
                    // 200 sets it to 300.
                    if (this.Count != 0 && this.Count % this.ExpansionRatio == 0)
                    {
                        mKeys.Capacity = this.Count + this.ExpansionRatio;
                        mValues.Capacity = this.Count + this.ExpansionRatio;
                    }
                    break;
                case ExpansionMode.Geometric:
                    if (this.Count != 0 && this.Count % this.ExpansionRatio == 0)
                    {
                        // Multiplies the current count: with ratio 3, the add at Count 3 sets
                        // capacity to 9 and the add at Count 6 sets it to 18.
                        mKeys.Capacity = this.Count * this.ExpansionRatio;
                        mValues.Capacity = this.Count * this.ExpansionRatio;
                    }
                    break;
            }

            // Add the key-value pair
            mKeys.Add(key);
            mValues.Add(value);
        }

        public bool ContainsKey(TKey key)
        {
            return mKeys.Contains(key);
        }

        /// <summary>
        /// Removes from both lists at the same index so keys and values stay aligned.
        /// </summary>
        public bool Remove(TKey key)
        {
            int index = mKeys.IndexOf(key);
            if (index >= 0)
            {
                mKeys.RemoveAt(index);
                mValues.RemoveAt(index);
                return true;
            }
            return false;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            int index = mKeys.IndexOf(key);
            if (index >= 0)
            {
                value = mValues.ElementAt(index);
                return true;
            }
            else
            {
                // On a miss the out value is default(TValue) and the result is false.
                value = default(TValue);
                return false;
            }
        }

        /// <summary>
        /// Unlike Dictionary, a missing key throws InvalidOperationException on both get and set,
        /// and the setter never adds a new key.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                int index = mKeys.IndexOf(key);
                if (index >= 0)
                {
                    return mValues.ElementAt(index);
                }
                else
                    throw new InvalidOperationException("Invalid key");
            }
            set
            {
                int index = mKeys.IndexOf(key);
                if (index >= 0)
                {
                    // Removing and then inserting at the same index keeps the new value paired
                    // with its key.
                    mValues.RemoveAt(index);
                    mValues.Insert(index, value);
                    return;
                }
                throw new InvalidOperationException("Invalid key");
            }
        }

        #endregion

        #region ICollection<KeyValuePair<TKey,TValue>> Members

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            mValues.Clear();
            mKeys.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // Calls Equals on the stored value, so when the key is present and its stored value is
            // null, this throws NullReferenceException.
            return mKeys.Contains(item.Key) && mValues[mKeys.IndexOf(item.Key)].Equals(item.Value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            if (array == null || array.Length == 0)
            {
                arrayIndex = 0;
                array = new KeyValuePair<TKey, TValue>[Count];
            }
            int j = 0;
            // Copies pairs in storage order starting at arrayIndex; the array needs Count slots
            // from that position on, or indexing throws IndexOutOfRangeException.
            for (int i = arrayIndex; i < arrayIndex + Count; i++)
            {
                array[i] = new KeyValuePair<TKey, TValue>(mKeys[j], mValues[j]);
                j++;
            }
        }

        /// <summary>
        /// Matches on the key only; the value in item is not compared.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            int index = mKeys.IndexOf(item.Key);
            if (index >= 0)
            {
                mKeys.RemoveAt(index);
                mValues.RemoveAt(index);
                return true;
            }
            return false;
        }

        #endregion

        #region IEnumerable<KeyValuePair<TKey,TValue>> Members

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Builds a snapshot first, so changing the collection during a foreach neither throws
            // nor shows up in the running enumeration.
            KeyValuePair<TKey, TValue>[] items = new KeyValuePair<TKey, TValue>[Count];
            for (int i = 0; i < Count; i++)
            {
                items[i] = new KeyValuePair<TKey, TValue>(mKeys[i], mValues[i]);
            }
            return items.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
