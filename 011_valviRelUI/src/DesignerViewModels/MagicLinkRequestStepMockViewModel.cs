/*
 * Adds a parameterless constructor that passes null for both base arguments.
 */
using valviRel.UI.Login;

namespace valviRel.UI.DesignerViewModels
{
    public class MagicLinkRequestStepMockViewModel : MagicLinkRequestStepViewModel
    {
        public MagicLinkRequestStepMockViewModel()
            : base(null, null) { }
    }
}
