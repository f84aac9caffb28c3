/*
 * Contract for a text box view model: editable text and error flag, with read-only focus,
 * watermark, multi-line and icon-hover state.
 */
using valviRel.UI.Extensions;

namespace valviRel.UI.Shared.Components.Forms
{
    public interface ITextBoxViewModel
    {
        string Text { get; set; }
        bool HasFocus { get; }
        string Watermark { get; }
        bool IsMultiLine { get; }
        bool InErrorState { get; set; }
        bool IconHasMouseOver { get; }
    }
}
