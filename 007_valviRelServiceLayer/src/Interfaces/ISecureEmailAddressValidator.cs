using System.Collections.Immutable;
using System.Reactive.Concurrency;

namespace valviRel.ServiceLayer.Interfaces
{
    /// <summary>
    /// Checks email addresses and URLs against a list of secure domains that is fetched by polling.
    /// </summary>
    public interface ISecureEmailAddressValidator
    {
        /// <summary>
        /// Until the first poll completes, the validation calls below may have no domain list to
        /// check against.
        /// </summary>
        void StartPollingForDomains();

        /// <summary>
        /// Email addresses follow the [local part]@[domain].[tld] format
        /// Currently we start to poll for the secure domains on app load
        /// So this function will likely need to be updated in the future to be an async polling call
        /// So we could poll on app load and then block things that use emails if the polling hasn't completed
        /// This currently won't change any of the number we record.
        /// </summary>
        /// <returns>Is the email address secure</returns>
        bool IsValidSecureEmailAddress(string emailAddress);

        /// <summary>
        /// Urls are made up of a protocol, domain name and path.
        /// This function only validates the domain name not the path
        /// </summary>
        /// <returns>Is the url secure</returns>
        bool IsValidSecureUrl(string url);

        /// <summary>
        /// Blocked is checked separately from secure; an address can fail one check without failing
        /// the other.
        /// </summary>
        bool IsBlockedEmailAddress(string emailAddress);
    }
}
