/*
 * LINQ-based helpers for reordering and bulk-adding to collections, and for testing membership and
 * equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bravatec.Xamarin.Forms
{
    public static class CollectionExtentions
    {
        /// <summary>
        /// Output follows the order of sortKeys because the keys are the outer side of the join.
        /// Items that match no key are dropped, and each key-item match yields one result. Example:
        /// keys [3,1] and items with ids 1, 2 and 3 give item 3 then item 1.
        /// </summary>
        public static IEnumerable<TResult> SortBy<TResult, TKey>(this IEnumerable<TResult> sortItems, IEnumerable<TKey> sortKeys, Func<TResult, TKey> matchFunc)
        {
            return sortKeys.Join(sortItems, k => k, matchFunc, (k, i) => i);
        }

        public static void AddRange<T>(this ICollection<T> destination,
                               IEnumerable<T> source)
        {
            List<T> list = destination as List<T>;

            if (list != null)
            {
                // List<T> can be modified most cheaply; AddRange is O(n)
                list.AddRange(source);
            }
            else
            {
                // Fallback to Add method for anything else
                foreach (T item in source)
                {
                    destination.Add(item);
                }
            }
        }

        public static bool In<T>(this T obj, params T[] args)
        {
            return args.Contains(obj);
        }

        /// <summary>
        /// A plain static helper, not an extension method; null or empty input counts as all equal.
        /// </summary>
        public static bool AllEqual<T>(params T[] values)
        {
            if (values == null || values.Length == 0) return true;
            return values.All(o => o.Equals(values[0]));
        }
    }
}
