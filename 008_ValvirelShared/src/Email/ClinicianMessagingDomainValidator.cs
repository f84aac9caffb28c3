/*
 * Widens the secure-domain checks for clinician messaging by also accepting addresses and URLs
 * whose domain is on a fixed amber list. This is on top of whatever the wrapped
 * ISecureDomainValidatorShared accepts. URL parsing is delegated to the wrapped validator, so both
 * layers match against the same host name.
 */
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;

using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;


namespace valviRel.Shared.Email
{
  public class ClinicianMessagingDomainValidator : IClinicianMessagingDomainValidator, ISecureDomainValidatorShared
  {
    private readonly ISecureDomainValidatorShared _secureDomainValidatorShared;

    public ClinicianMessagingDomainValidator(ISecureDomainValidatorShared secureDomainValidatorShared)
    {
      _secureDomainValidatorShared = secureDomainValidatorShared;
    }

    /// <summary>
    /// The wrapped validator is asked first, and the amber list is consulted only when it rejects
    /// the address.
    /// </summary>
    public bool IsValidSecureEmailAddress(string emailAddress, ImmutableArray<AllowedDomain> accreditedEmailDomains) =>
      _secureDomainValidatorShared.IsValidSecureEmailAddress(emailAddress, accreditedEmailDomains) ||
      IsEmailAddressOnAmberList(emailAddress);

    public bool IsEmailAddressOnAmberList(string emailAddress) =>
      EmailHelper.IsEmailAllowed(emailAddress, _hardcodedAmberListDomains, true, true);

    public bool IsUrlOnAmberList(string url)
    {
      // A URL that cannot be parsed gives false; otherwise the parsed host, not the raw text, is
      // matched against the amber list.
      if (FormatUrlOrDefault(url) is ValueTuple<string, string> (_, var domain))
        return _hardcodedAmberListDomains.Any(ad => ad.IsMatch(domain, true, true));
      else
        return false;
    }

    public bool IsValidSecureUrl(string url, ImmutableArray<AllowedDomain> accreditedEmailDomains)
    {
      // Parsing first means an unparseable URL is rejected before either the wrapped validator or
      // the amber list is consulted.
      if (FormatUrlOrDefault(url) is ValueTuple<string, string> (_, var domain))
        return
          _secureDomainValidatorShared.IsValidSecureUrl(url, accreditedEmailDomains) ||
          _hardcodedAmberListDomains.Any(ad => ad.IsMatch(domain, true, true));
      else
        return false;
    }

    public (string Url, string HostName)? FormatUrlOrDefault(string url) =>
      _secureDomainValidatorShared.FormatUrlOrDefault(url);

    /// <summary>
    /// Built once when the type is initialised from ClinicianMessagingAmberEmailDomainsList, with
    /// each name turned into an external AllowedDomain.
    /// </summary>
    private static readonly ImmutableArray<AllowedDomain> _hardcodedAmberListDomains = ClinicianMessagingAmberEmailDomainsList.EmailDomains
        .Select(domain => AllowedDomain.CreateExternal(domain, true))
        .ToImmutableArray();
  }
}
