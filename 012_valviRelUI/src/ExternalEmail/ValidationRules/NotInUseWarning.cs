/*
 * Warning rule that warns an address may no longer be in use when
 * EmailHelper.IsGsiFamilyDomainEmailAddress matches it. The warning carries a help link.
 */
using System;
using valviRel.Shared.Classes;

namespace valviRel.UI.ExternalEmail.ValidationRules
{
    public class NotInUseWarning : IWarningRule
    {
        public WarningResult Check(string value)
        {
            return !EmailHelper.IsGsiFamilyDomainEmailAddress(value)
                ? WarningResult.None()
                : WarningResult.Warn(
                    new WarningWithLink("This email address may no longer be in use.",
                        "Learn more here.",
                        new Uri("https://www.gov.uk/government/publications/changing-government-email-migrating-from-gsi/changing-government-email-migrating-from-gsi")));
        }
    }
}
