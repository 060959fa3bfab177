using System.Collections.Generic;
using System.Linq;

namespace Veldabex.Utilities
{
    /// <summary>
    /// Hash codes that agree with ValueEquality: values equal by content hash alike.
    /// </summary>
    public static class HashUtilities
    {
        /// <summary>
        /// Combines hash codes in order.
        /// </summary>
        public static int CombineHashCodes(params int[] hashCodes)
        {
            return hashCodes.Aggregate(17, (hash, code) => unchecked(hash * 31 + code));
        }

        /// <summary>
        /// The string's hash code, 0 for null.
        /// </summary>
        public static int HashString(string value)
        {
            return value?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// A hash of the keys and values in any order, 0 for null.
        /// </summary>
        public static int HashDictionaryValues<TKey, TValue>(IDictionary<TKey, TValue> values)
        {
            return values == null ? 0 : values.Aggregate(0, (hash, pair) => unchecked(hash + CombineHashCodes(pair.Key.GetHashCode(), pair.Value?.GetHashCode() ?? 0)));
        }

        /// <summary>
        /// The comparer's hash code of the value, 0 for null.
        /// </summary>
        public static int HashPossibleNull<T>(T value, IEqualityComparer<T> comparer)
        {
            return value == null ? 0 : comparer.GetHashCode(value);
        }

        /// <summary>
        /// A hash of the values in order; null and empty give 0.
        /// </summary>
        public static int HashArrayValues<T>(T[] values)
        {
            return HashEnumerableValues(values);
        }

        /// <summary>
        /// A hash of the values in order; null and empty give 0.
        /// </summary>
        public static int HashEnumerableValues<T>(IEnumerable<T> values)
        {
            return values == null ? 0 : values.Aggregate(0, (hash, value) => unchecked(hash * 31 + (value?.GetHashCode() ?? 0)));
        }
    }
}
