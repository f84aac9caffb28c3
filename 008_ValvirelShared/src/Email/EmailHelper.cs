using System;
using System.Collections.Immutable;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Checks on e-mail addresses: their form, and whether their domain is on a list.
    /// </summary>
    public static class EmailHelper
    {
        // One '@', no spaces, and a dot in the domain with text on both sides.
        private static readonly Regex _emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$", RegexOptions.Compiled);

        // The retired government secure intranet domains; addresses there may no longer be in use.
        private static readonly Lazy<ImmutableArray<AllowedDomain>> _gsiFamilyDomains = new Lazy<ImmutableArray<AllowedDomain>>(() =>
            new[] { "gsi.gov.uk", "gsx.gov.uk", "gse.gov.uk", "gcsx.gov.uk" }
                .Select(x => AllowedDomain.CreateExternal(x, true))
                .ToImmutableArray());

        private static readonly ImmutableArray<AllowedDomain> _nhsUkDomain = ImmutableArray.Create(AllowedDomain.CreateExternal("nhs.uk", true));

        public static bool IsValidEmailAddress(string emailAddress) =>
            emailAddress != null && _emailPattern.IsMatch(emailAddress.Trim());

        /// <summary>
        /// True for a valid address whose domain (or, where the entry allows it, a parent domain)
        /// is in the list.
        /// </summary>
        public static bool IsEmailAllowed(string emailAddress, ImmutableArray<AllowedDomain> allowedDomains, bool matchInternal, bool matchExternal)
        {
            if (!IsValidEmailAddress(emailAddress) || allowedDomains.IsDefaultOrEmpty)
                return false;

            var domain = emailAddress.Trim().Split('@')[1];
            return allowedDomains.Any(x => x.IsMatch(domain, matchInternal, matchExternal));
        }

        public static Lazy<ImmutableArray<AllowedDomain>> GetGsiFamilyDomains() => _gsiFamilyDomains;

        public static bool IsGsiFamilyDomainEmailAddress(string emailAddress) =>
            IsEmailAllowed(emailAddress, _gsiFamilyDomains.Value, true, true);

        public static bool IsNhsUkEmail(string emailAddress) => IsEmailAllowed(emailAddress, _nhsUkDomain, true, true);

        /// <summary>
        /// No body widens the accepted addresses: the secure address checks always apply.
        /// </summary>
        public static bool IsAnyEmailAddressAccepted(string emailBody) => false;

        public static bool IsAllowedToReceiveReplyFromWebLink(string emailAddress) => IsValidEmailAddress(emailAddress);

        /// <summary>
        /// SHA-256 of the trimmed, lowercased address as lowercase hex, so analytics never carry
        /// the address itself. Null for no address.
        /// </summary>
        public static string GetEmailAddressHashHex(string emailAddress)
        {
            if (emailAddress == null)
                return null;

            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(emailAddress.Trim().ToLowerInvariant()));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}

namespace valviRel.Shared.Constants
{
    /// <summary>
    /// Domains that are not secure but may be messaged with a warning. None are listed yet.
    /// </summary>
    public static class ClinicianMessagingAmberEmailDomainsList
    {
        public static readonly ImmutableArray<string> EmailDomains = ImmutableArray<string>.Empty;
    }
}
