/*
 * Contract for checking email addresses and URLs against a caller-supplied list of accredited
 * domains, and for formatting a URL into a nullable pair of URL and host name.
 */
using valviRel.Shared.Classes;
using System.Collections.Immutable;

namespace valviRel.Shared.Email
{
    public interface ISecureDomainValidatorShared
    {
        bool IsValidSecureEmailAddress(string emailAddress, ImmutableArray<AllowedDomain> accreditedEmailDomains);
        bool IsValidSecureUrl(string url, ImmutableArray<AllowedDomain> accreditedEmailDomains);
        (string Url, string HostName)? FormatUrlOrDefault(string url);
    }
}
