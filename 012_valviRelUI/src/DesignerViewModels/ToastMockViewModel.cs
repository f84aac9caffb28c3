/*
 * Passes 1000 to the ToastViewModel constructor, then calls Display with a title, detail text and
 * ToastTheme.Error, so the toast is filled in when created.
 */
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
    public class ToastMockViewModel : ToastViewModel
    {
        public ToastMockViewModel()
        : base(1000)
        {
            Display("The asignee has been updated for all messages", "Responses to multiple messages can only be assigned to one person.", ToastTheme.Error);
        }
    }
}
