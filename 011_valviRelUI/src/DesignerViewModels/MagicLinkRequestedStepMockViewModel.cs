/*
 * Adds a parameterless constructor giving the base a sample address and two nulls.
 */
using valviRel.UI.Login;

namespace valviRel.UI.DesignerViewModels
{
    public class MagicLinkRequestedStepMockViewModel : MagicLinkRequestedStepViewModel
    {
        public MagicLinkRequestedStepMockViewModel()
            : base("sample.clinician@clinic.example", null, null) { }
    }
}
