/*
 * Validator stub with no logic: starting polling does nothing, and every check, the
 * blocked-address check included, returns true for any input.
 */
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.DesignerViewModels.AddContact
{
    public class MockSecureEmailAddressValidator : ISecureEmailAddressValidator
    {
        public void StartPollingForDomains()
        {
        }
        public bool IsValidSecureEmailAddress(string emailAddress)
        {
            return true;
        }

        public bool IsValidSecureUrl(string url)
        {
            return true;
        }

        public bool IsBlockedEmailAddress(string emailAddress) => true;
    }
}
