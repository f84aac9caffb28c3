/*
 * Holds a start/end pair that converts implicitly to and from a tuple, and merges lists of ranges
 * that overlap or touch.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions
{
    public class DateTimeOffsetRange
    {
        public DateTimeOffsetRange(DateTimeOffset start, DateTimeOffset end)
        {
            this.Start = start;
            this.End = end;
        }

        public DateTimeOffset Start { get; private set; }
        public DateTimeOffset End { get; private set; }

        public static implicit operator (DateTimeOffset start, DateTimeOffset end) (DateTimeOffsetRange range)
        {
            return (range.Start, range.End);
        }

        public static implicit operator DateTimeOffsetRange((DateTimeOffset start, DateTimeOffset end) range)
        {
            return new DateTimeOffsetRange(range.start, range.end);
        }
        
        public static ImmutableArray<DateTimeOffsetRange> CombineOverlappingRanges(ImmutableArray<DateTimeOffsetRange> ranges)
        {
            // With zero or one range the input array is returned as is.
            if (ranges.Length <= 1)
            {
                return ranges;
            }
            
            var result = new List<DateTimeOffsetRange>();

            DateTimeOffsetRange? current = null;
            // Ranges are sorted by Start. A range joins the current merged one when its start date
            // is no later than the day after the current end date, so ranges that touch on
            // consecutive days merge. A range ending on day 3 absorbs one starting on day 4, but
            // one starting on day 5 opens a new range.
            foreach (var range in ranges.OrderBy(x => x.Start))
            {
                //Start new range if current == null or if range does not overlap existing range
                if (current == null ||  range.Start.Date > current.End.Date.AddDays(1))
                {
                    // A copy is taken so that widening End below never changes the caller's range
                    // objects.
                    current = new DateTimeOffsetRange(range.Start, range.End);
                    result.Add(current);
                }
                else if (range.End > current.End)
                {
                    // Extends the End of the current merged range.
                    current.End = range.End;
                }
            }

            return result.ToImmutableArray();
        }
    }
}
