/*
 * Parameterless constructor passing null, a fixed sample email and an organisation name to the
 * base.
 */
using valviRel.UI.ChainWarnings;

#nullable enable
namespace valviRel.UI.DesignerViewModels
{
    public class InactiveUserInOrganisationMockViewModel : InactiveUserInOrganisationViewModel
    {
        public InactiveUserInOrganisationMockViewModel()
            : base(null, "mock-user@clinic.example", "The Agile Practice")
        {
        }
    }
}
