/*
 * Adds a parameterless constructor, passing null to the base view model.
 */
using valviRel.UI.Login;

namespace valviRel.UI.DesignerViewModels
{
    public class ContinueInBrowserPopupMockViewModel : ContinueInBrowserPopupViewModel
    {
        public ContinueInBrowserPopupMockViewModel()
            : base(null) { }
    }
}
