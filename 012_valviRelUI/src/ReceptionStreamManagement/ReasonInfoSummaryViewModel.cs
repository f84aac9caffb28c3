/*
 * Wraps a ReasonSectionInfo for display. It keeps the source object and its heading, and flattens
 * each detail, which is a sequence of text segments, into one string by joining the segments'
 * OriginalText in order.
 */
namespace valviRel.UI.ReceptionStreamManagement
{
    using System.Collections.Immutable;
    using System.Linq;
    using Valvirel.Library.Extensions;
    using ServiceLayer.Entities;

    public class ReasonInfoSummaryViewModel
    {
        public static ReasonInfoSummaryViewModel Create(ReasonSectionInfo dto) =>
            new ReasonInfoSummaryViewModel(dto);

        private ReasonInfoSummaryViewModel(ReasonSectionInfo info)
        {
            Info = info;
            Heading = info.Heading;
            DisplayDetails = _Aggregate(info.Details);
        }

        public ReasonSectionInfo Info { get; }
        public string Heading { get; }
        public ImmutableArray<string> DisplayDetails { get; }

        /// <summary>
        /// Concatenation starts from an empty seed, so segments "Call " and "111" give "Call 111",
        /// and a detail with no segments gives "".
        /// </summary>
        private static ImmutableArray<string> _Aggregate(ImmutableArray<ImmutableArray<TextSegment>> details) =>
            details
                .ToImmutableArray(x => x.Aggregate("", (a, b) => a + b.OriginalText));
    }
}
