using System.Collections.Generic;

namespace ObdaFen.Common.Extensions
{
    public static class KeyValuePairExtensions
    {
        /// <summary>
        /// Fills the array with (key, value) pairs taken side by side from keys and values, until
        /// the array or either sequence ends.
        /// </summary>
        public static void CopyTo<TKey, TValue>(this KeyValuePair<TKey, TValue>[] target, IEnumerable<TKey> keys, IEnumerable<TValue> values)
        {
            if (target == null || keys == null || values == null)
                return;

            using (var k = keys.GetEnumerator())
            using (var v = values.GetEnumerator())
            {
                for (int i = 0; i < target.Length && k.MoveNext() && v.MoveNext(); ++i)
                    target[i] = new KeyValuePair<TKey, TValue>(k.Current, v.Current);
            }
        }
    }
}
