/*
 * Supplies fixed data for a card view at design time: a reason title, one heading section of text
 * segments and an edit button. The constructor builds the single ReasonSectionViewModel from a
 * ReasonSectionInfo whose segment list comes from _CreateTextSegment, with no entity data. Every
 * property is get-only, so nothing changes after construction.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.SyneNor;
using valviRel.UI.ReceptionStream;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using System.Collections.Immutable;
namespace valviRel.UI.DesignerViewModels
{
    public class CardMockViewModel : ICardViewModel
    {
        public CardMockViewModel()
        {
            // ReasonInfo holds exactly one section, of type Heading with id "1". Each
            // _CreateTextSegment call here wraps one string, so the outer array holds eight inner
            // one-element arrays, one per string. The string.Empty entries fall between the three
            // label and value pairs.
            ReasonInfo = ImmutableArray.ToImmutableArray(new[]
                                              {
                                                  new ReasonSectionViewModel(new ReasonSectionInfo("1",
                                                                                                   ReasonInfoType.Heading,
                                                                                                   "Heading",
                                                                                                   ImmutableArray<ReasonEntityData>.Empty,
                                                                                                   ImmutableArray.ToImmutableArray(new[] {
                                                                                                        _CreateTextSegment("Trust"),
                                                                                                        _CreateTextSegment("Northgate and Riverside"),
                                                                                                        _CreateTextSegment(string.Empty),
                                                                                                        _CreateTextSegment("Email"),
                                                                                                        _CreateTextSegment("northgateriverside@hospital.example"),
                                                                                                        _CreateTextSegment(string.Empty),
                                                                                                        _CreateTextSegment("Telephone"),
                                                                                                        _CreateTextSegment("0203 000 4567"),
                                                                                                   }))),
                                              }
            );
        }
        public string Reason { get; } = "Accident and Emergency";
        public ImmutableArray<ReasonSectionViewModel> ReasonInfo { get; }

        /// <summary>
        /// The button gets null as its first argument and true as its second. Its icon is the
        /// pencil glyph drawn in the Stone grey brush.
        /// </summary>
        public ButtonDrawingImageViewModel SuggestEditButton { get; } = new ButtonDrawingImageViewModel(null,
                   true,
                   "Edit",
                   SvgIconsHelper.GetIcon("Line.Pencil", BrushesHelper.GreyScale.Stone));

        /// <summary>
        /// Maps each given string through TextSegment.CreateTextOnly with the library's
        /// ToImmutableArray overload. One argument yields a one-element array; with no arguments
        /// the params array is empty, and so is the result.
        /// </summary>
        private static ImmutableArray<TextSegment> _CreateTextSegment(params string[] someText) => someText.ToImmutableArray(TextSegment.CreateTextOnly);
    }
}
