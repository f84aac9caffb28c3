/*
 * Adds a parameterless constructor passing null for all four base arguments.
 */
using valviRel.UI.Login;

namespace valviRel.UI.DesignerViewModels
{
    public class ContinueWithSsoMockViewModel : ContinueWithSsoViewModel
    {
        public ContinueWithSsoMockViewModel()
            : base(null, null, null, null) { }
    }
}
