/*
 * Flattens an exception tree into one list, outermost first, and a null input gives an empty list.
 * It follows each InnerException chain depth-first. When expansion is on, it then walks the
 * remaining InnerExceptions of every AggregateException.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Valvirel.Library.Extensions
{
    public static class ExceptionExtensions
    {
        public static ImmutableList<Exception> GetAllExceptionsDeep(this Exception outer, bool expandAggregateExceptions = true) => _GetDeep(ImmutableList<Exception>.Empty, outer, expandAggregateExceptions);

        private static ImmutableList<Exception> _GetDeep(ImmutableList<Exception> lst, Exception nxt, bool expandAggregateExceptions)
        {
            if (nxt == null) return lst;

            // For an AggregateException with inner exceptions [e1, e2], e1 is already reached
            // through InnerException, so only e2's chain is appended: agg, e1…, e2….
            return _GetDeep(lst.Add(nxt), nxt.InnerException, expandAggregateExceptions) switch
            {
                var output when expandAggregateExceptions && nxt is AggregateException aggEx => aggEx
                    .InnerExceptions
                    .Where(inEx => inEx != nxt.InnerException) // Since this is contained within _GetDeep(...), we need to avoid re-checking inner exceptions
                    .Aggregate(output, (agg, x) => _GetDeep(agg, x, true)),
                var output => output
            };
        }
    }
}
