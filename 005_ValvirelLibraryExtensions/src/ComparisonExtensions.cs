/*
 * Compares sequences with caller-supplied predicates instead of the types' own equality, and
 * reuses existing list items when a newly built list matches them. AreSameContent sorts both sides
 * by the same key before the pairwise walk, so the order of the inputs does not matter. The other
 * two comparers walk both enumerators in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions
{
    public static class ComparisonExtensions
    {
        public static bool AreSameContent<T>(this IEnumerable<T> itemsThis, IEnumerable<T> itemsThat,
            Func<T, IComparable> fnOrder, Func<T, T, bool> fnAreSame)
        {
            return itemsThis.OrderBySafe(fnOrder).SequenceEqualsByFunctionDifferentTypes(itemsThat.OrderBySafe(fnOrder), fnAreSame);
        }

        public static bool SequenceEqualsByFunction<T>(this IEnumerable<T> itemsThis, IEnumerable<T> itemsThat, Func<T, T, bool> fnAreSame)
        {
            return itemsThis.SequenceEqualsByFunctionDifferentTypes(itemsThat, fnAreSame);
        }

        public static bool SequenceEqualsByFunctionDifferentTypes<T1, T2>(this IEnumerable<T1> itemsThis, IEnumerable<T2> itemsThat,
            Func<T1, T2, bool> fnAreSame)
        {
            using (var left = itemsThis.GetEnumerator())
            using (var right = itemsThat.GetEnumerator())
            {
                // False comes from the first mismatch or from one side running out first: [1,2]
                // against [1,2,3] passes both pairs, then the trailing MoveNext on the right finds
                // a third item.
                while (left.MoveNext())
                {
                    if (!right.MoveNext()) return false;

                    if (!fnAreSame(left.Current, right.Current))
                        return false;
                }

                if (right.MoveNext()) return false;
            }

            return true;
        }

        public static ImmutableList<T> FromNewWithExistingIfSame<T>(this ImmutableList<T> newItems, ImmutableList<T> existing, Func<T, T, bool> areSame)
            where T : class
        {
            return newItems.ToImmutableList((newItem, nx) =>
            {
                var existingItem = existing.IndexOrDefault(nx);
                // When the item at the same index in the existing list is non-null and the
                // predicate calls the two the same, the existing instance is kept instead of the
                // new one. Unchanged entries therefore keep their identity.
                return existingItem != null && areSame(newItem, existingItem) ? existingItem : newItem;
            });
        }
    }
}
