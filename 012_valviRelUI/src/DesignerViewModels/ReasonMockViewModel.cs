/*
 * Supplies fixed sample data for a reason view at design time: a reason text, an edit button and
 * one text section made of eight lines. The constructor builds the section's lines through
 * _CreateTextSegment, which turns each string it receives into a text-only segment, so every line
 * is an immutable array of segments.
 */
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ReceptionStream;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class ReasonMockViewModel : IReasonViewModel
    {
        public string Reason { get; set; } = "Reason";

        public ButtonViewModel SuggestEditButton { get; } = new ButtonViewModel(null, true, "Edit");

        public ReasonMockViewModel()
        {
            // The first line holds two segments, and the second is long enough to exercise
            // wrapping. Each of the three empty-string lines holds a single segment with empty
            // text, and they sit between lines that have text.
            ReasonInfo = ImmutableArray.ToImmutableArray(new[]
            {
                new ReasonSectionViewModel(new ReasonSectionInfo(
                    "1",
                    ReasonInfoType.Text,
                    "Test",
                    ImmutableArray.Create<ReasonEntityData>(),
                    ImmutableArray.ToImmutableArray(new[]
                    {
                        _CreateTextSegment("Some text", 
                            "should be same line and wrap for really really really long lines"),
                        _CreateTextSegment("More text"),
                        _CreateTextSegment("More text"),
                        _CreateTextSegment("More text"),
                        _CreateTextSegment(""),
                        _CreateTextSegment(""),
                        _CreateTextSegment(""),
                        _CreateTextSegment("More text"),
                    }))),
            });
        }

        public ImmutableArray<ReasonSectionViewModel> ReasonInfo { get; }

        private static ImmutableArray<TextSegment> _CreateTextSegment(params string[] someText)
        {
            return someText.ToImmutableArray(TextSegment.CreateTextOnly);
        }
    }

}
