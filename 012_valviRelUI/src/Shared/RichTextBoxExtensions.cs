/*
 * Compares positions in a flow document and inserts a batch of inlines before or after a run so
 * that they keep their array order.
 */
using System;
using System.Collections.Immutable;
using System.Windows.Documents;
using Valvirel.Library.Extensions;
using System.Linq;

namespace valviRel.UI.Shared
{
    public static class RichTextBoxExtensions
    {
        /// <summary>
        /// True when one lies strictly later in the document than two; a zero offset (same
        /// position) gives false.
        /// </summary>
        public static bool IsAfter(this TextPointer one, TextPointer two)
        {
            return one.GetOffsetToPosition(two) < 0;
        }

        /// <summary>
        /// GetOffsetToPosition(two) is negative when two comes before one, and zero at the same
        /// spot, so this is true in both of those cases.
        /// </summary>
        public static bool IsAtOrAfter(this TextPointer one, TextPointer two)
        {
            return one.GetOffsetToPosition(two) <= 0;
        }

        /// <summary>
        /// A non-negative offset means two is at or after one, which puts one at or before it.
        /// </summary>
        public static bool IsAtOrBefore(this TextPointer one, TextPointer two)
        {
            return one.GetOffsetToPosition(two) >= 0;
        }

        public static void InsertBefore(this InlineCollection inlines, Run currentRun, ImmutableArray<Inline> set)
        {
            // Each inline goes directly before the same run, so they line up in array order: for
            // [a, b], the result is a b run.
            set.ForEach(x => inlines.InsertBefore(currentRun, x));
        }

        public static void InsertAfter(this InlineCollection inlines, Run pinned, ImmutableArray<Inline> set)
        {
            // Inserting after the same run pushes earlier inserts to the right, so the array is
            // reversed first: [a, b] inserts b and then a, giving run a b.
            set.Reverse().ForEach(x => inlines.InsertAfter(pinned, x));
        }
    }
}
