using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaFen.Protocols.Dbc
{
    /// <summary>
    /// Represents an enumeration discovered in the format of key value pairs in a list.
    /// </summary>
    public class DbcEnum : IEnumerable<KeyValuePair<int, string>>
    {
        /// <summary>
        /// Symbolic values in the enumerable.
        /// </summary>
        private List<KeyValuePair<int, string>> mValues;

        /// <summary>
        /// Count of the enumerable.
        /// </summary>
        public int Count { get { return this.mValues.Count; } }

        /// <summary>
        /// Enumerable key indexer.
        /// </summary>
        /// <param name="key">Key to search for in the collection.</param>
        /// <returns>Returns an enumerated string that maps to the key if found.</returns>
        public string this[int key] { get { return this.mValues.Find(val => val.Key == key).Value; } }

        /// <summary>
        /// Enumerable value indexer.
        /// </summary>
        /// <param name="value">Value to search for in the collection.</param>
        /// <returns>Returns an enumerated key that maps to the value if found.</returns>
        public int this[string value] { get { return this.mValues.Find(val => val.Value == value).Key; } }

        /// <summary>
        /// Constructs a dbcenum from the provided values or an empty dbcenum if no values are provided.
        /// </summary>
        /// <param name="values">Key value pairs that define an enumerator symbol.</param>
        public DbcEnum(IEnumerable<KeyValuePair<int, string>> values = null)
        {
            // The list allows repeated keys and values. The indexers return the first entry that
            // matches.
            this.mValues = new List<KeyValuePair<int, string>>();

            if (values != null)
            {
                // The pairs are copied, so later changes to the source sequence do not affect this
                // enum.
                this.mValues.AddRange(values);
            }
        }
        /// <summary>
        /// Constructs a dbc enum from the provided string values. Automatically generates keys for the values in the provided order.
        /// Example: Our values are enum["ON","OFF"] then the generated keys will be 0=ON, 1=OFF.
        /// </summary>
        /// <param name="values">Values to assign to the enumerators keys.</param>
        public DbcEnum(IEnumerable<string> values) : this((IEnumerable<KeyValuePair<int,string>>)null)
        {
            // A null sequence leaves the enum empty.
            if (values != null)
            {
                for (int i = 0; i < values.Count(); i++)
                {
                    // Keys follow position, and each label is trimmed: [" ON", "OFF "] gives 0=ON,
                    // 1=OFF.
                    this.Add(i, values.ElementAt(i).Trim());
                }
            }
        }

        /// <summary>
        /// Adds a new value to the enumerable.
        /// </summary>
        /// <param name="key">Key of the new enumerable value.</param>
        /// <param name="value">Value of the new enumerable.</param>
        public void Add(int key, string value)
        {
            // No duplicate check is made. A repeated key is stored again, and the key indexer
            // still returns the earlier entry.
            this.mValues.Add(new KeyValuePair<int, string>(key, value));
        }

        /// <summary>
        /// Determines if a particular key already exists in the enumerable.
        /// </summary>
        /// <param name="key">Key to search for in the enumerable.</param>
        /// <returns>Returns true if the key is found in the enumerable.</returns>
        public bool ContainsKey(int key)
        {
            // Call this before this[int]. A missing key makes that indexer return null, and a
            // missing value makes this[string] return 0, which cannot be told apart from a real
            // key 0.
            return this.mValues.Exists(pair => pair.Key == key);
        }

        /// <summary>
        /// Determines if a particular value already exists in the enumerable.
        /// </summary>
        /// <param name="value">Value to search for in the enumerable.</param>
        /// <returns>Returns true if the value is found in the enumerable.</returns>
        public bool ContainsValue(string value)
        {
            // Values are compared with ordinal, case-sensitive string equality.
            return this.mValues.Exists(pair => pair.Value == value);
        }

        /// <summary>
        /// A function to iterate over the enumerator's key-value pairs.
        /// </summary>
        /// <returns>Returns the object's enumerator.</returns>
        public IEnumerator<KeyValuePair<int, string>> GetEnumerator()
        {
            return this.mValues.GetEnumerator();
        }

        /// <summary>
        /// A function to iterate over the enumerator's key-value pairs.
        /// </summary>
        /// <returns>Returns the object's enumerator.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.mValues.GetEnumerator();
        }
    }
}
