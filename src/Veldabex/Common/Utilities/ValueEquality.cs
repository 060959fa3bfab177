using System;
using System.Collections.Generic;
using System.Linq;

namespace Veldabex.Common.Utilities
{
    /// <summary>
    /// Compares values, collections included, by their contents; two nulls are equal.
    /// </summary>
    public static class ValueEquality
    {
        /// <summary>
        /// Ordinal string equality; null differs from empty.
        /// </summary>
        public static bool AreStringsEqual(string x, string y)
        {
            return string.Equals(x, y, StringComparison.Ordinal);
        }

        public static bool AreNullableIntsEqual(int? x, int? y)
        {
            return Nullable.Equals(x, y);
        }

        public static bool AreNullableGuidsEqual(Guid? x, Guid? y)
        {
            return Nullable.Equals(x, y);
        }

        public static bool AreNullableDateTimesEqual(DateTime? x, DateTime? y)
        {
            return Nullable.Equals(x, y);
        }

        /// <summary>
        /// Whether both dictionaries hold the same keys with equal values, in any order.
        /// </summary>
        public static bool AreDictionariesEqual<TKey, TValue>(IDictionary<TKey, TValue> x, IDictionary<TKey, TValue> y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }

            TValue value;
            return x.Count == y.Count && x.All(pair => y.TryGetValue(pair.Key, out value) && EqualityComparer<TValue>.Default.Equals(pair.Value, value));
        }

        /// <summary>
        /// Whether both arrays hold equal values in the same order. With nullEqualsEmpty a null
        /// array equals an empty one.
        /// </summary>
        public static bool AreArraysEqual<T>(T[] x, T[] y, bool nullEqualsEmpty)
        {
            if (nullEqualsEmpty)
            {
                return (x ?? new T[0]).SequenceEqual(y ?? new T[0]);
            }

            return AreListsEqual(x?.ToList(), y?.ToList());
        }

        /// <summary>
        /// Whether both lists hold equal values in the same order.
        /// </summary>
        public static bool AreListsEqual<T>(List<T> x, List<T> y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }

            return x.SequenceEqual(y);
        }
    }
}
