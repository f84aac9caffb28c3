/*
 * Exposes the scanned email addresses as an immutable list for display.
 */
using System.Collections.Immutable;

namespace valviRel.UI.ExternalEmail;

public interface IScannedEmailAddressesViewModel
{
    ImmutableArray<ScannedEmailAddress> ScannedEmailAddresses { get; }
}
