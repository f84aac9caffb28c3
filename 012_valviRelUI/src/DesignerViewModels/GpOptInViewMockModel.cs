/*
 * Builds GpOptInViewModel for the designer with a null first argument and a callback that does
 * nothing.
 */
using valviRel.Shared.Classes;
using valviRel.UI.ExternalEmail.RecordView;

namespace valviRel.UI.DesignerViewModels
{
    public class GpOptInViewMockModel : GpOptInViewModel
    {
        public GpOptInViewMockModel() : base(null, () => {}) { }
    }
}
