/*
 * Derives from the scanned addresses view model with an empty address list, so no addresses are
 * held.
 */
using System.Collections.Immutable;
using valviRel.UI.ExternalEmail;

namespace valviRel.UI.DesignerViewModels
{
    public class ScannedEmailAddressesMockViewModel : ScannedEmailAddressesViewModel
    {
        public ScannedEmailAddressesMockViewModel() : base(ImmutableArray<ScannedEmailAddress>.Empty)
        {
        }
    }
}
