/*
 * Holds one allow-list domain, lower-cased with the invariant culture, with flags for whether
 * subdomains count and whether it is an external or internal entry. IsMatch lower-cases the
 * candidate the same way, so comparison is case-insensitive. A null name throws when lower-cased
 * in either constructor.
 */
using System;
using System.Globalization;

namespace valviRel.Shared.Classes
{

    public class AllowedDomain
    {
        public string Name { get; }
        public bool AllowSubdomains { get; }
        public bool IsExternal { get; }
        /// <summary>
        /// Derived as Name.Length * 16 + 2, so a five-character name gives 82.
        /// </summary>
        public int ApproxSizeBytes => (Name.Length * 8 * 2) + 2;


        /// <summary>
        /// Externally allowed domains are for sending from metro to chain
        /// </summary>
        public static AllowedDomain CreateExternal(string domain, bool allowSubdomains) => new AllowedDomain(domain, allowSubdomains, true);
        /// <summary>
        /// Internally allowed domains are for sending between our own platform
        /// </summary>
        public static AllowedDomain CreateInternal(string domain, bool allowSubdomains) => new AllowedDomain(domain, allowSubdomains, false);
        public static AllowedDomain FromDto(DTO.AllowedDomain allowedDomain)
        {
            return new AllowedDomain(allowedDomain);
        }

        private AllowedDomain(string name, bool allowSubdomains, bool isExternal)
        {
            Name = name.ToLower(CultureInfo.InvariantCulture);
            AllowSubdomains = allowSubdomains;
            IsExternal = isExternal;
        }

        private AllowedDomain(DTO.AllowedDomain allowedDomain)
        {
            Name = allowedDomain.Name.ToLower(CultureInfo.InvariantCulture);
            AllowSubdomains = allowedDomain.AllowSubdomains;
            IsExternal = allowedDomain.IsExternal;
        }

        internal bool IsMatch(string domain, bool matchInternal, bool matchExternal)
        {
            var domainLower = domain.ToLower(CultureInfo.InvariantCulture);
            // The leading dot keeps "badexample.com" from matching "example.com", while
            // "mail.example.com" matches when subdomains are allowed.
            var domainMatchesIsCorrect = domainLower == Name || (AllowSubdomains && domainLower.EndsWith("." + Name));
            // An entry matches only when its own kind was asked for; passing both flags true
            // accepts either kind, and both false matches nothing.
            var internalCorrect = (IsExternal && matchExternal) || (!IsExternal && matchInternal);
            return domainMatchesIsCorrect && internalCorrect;
        }
    }
}
