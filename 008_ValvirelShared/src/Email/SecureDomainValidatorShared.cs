/*
 * Decides whether an email address or URL belongs to a secure domain by matching it against a
 * fixed list plus the accredited domains the caller passes in. URLs are first normalised by
 * FormatUrlOrDefault, and the host name it returns is what gets matched.
 */
using valviRel.Shared.Classes;

using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace valviRel.Shared.Email
{
  public class SecureDomainValidatorShared : ISecureDomainValidatorShared
  {
    public bool IsValidSecureEmailAddress(string emailAddress, ImmutableArray<AllowedDomain> accreditedEmailDomains) =>
      EmailHelper.IsEmailAllowed(emailAddress, _hardcodedSecureEmailDomains, true, true) ||
      EmailHelper.IsEmailAllowed(emailAddress, accreditedEmailDomains, true, true);

    public bool IsValidSecureUrl(string url, ImmutableArray<AllowedDomain> accreditedEmailDomains)
    {
      // URLs are checked against more domains than addresses are: beyond the fixed and accredited
      // lists, this also includes the EmailHelper.GetGsiFamilyDomains set and nhs.uk.
      if (FormatUrlOrDefault(url) is ValueTuple<string, string> (_, var hostName))
        return
          _hardcodedSecureEmailDomains
          .Concat(accreditedEmailDomains)
          .Concat(EmailHelper.GetGsiFamilyDomains().Value)
          .Append(AllowedDomain.CreateExternal("nhs.uk", true))
          .Any(ad => ad.IsMatch(hostName, true, true));
      else
        return false;
    }

    public (string Url, string HostName)? FormatUrlOrDefault(string url)
    {
      try
      {
        // Text containing '@' is not treated as a URL, so an email address never passes as one.
        if (url == null || url.Contains('@'))
          return null;

        // Forcing the https scheme gives input without a scheme, such as "nhs.uk/path", the same
        // form as a full URL.
        var uri = new UriBuilder(url) { Scheme = Uri.UriSchemeHttps }.Uri;

        if (!uri.IsAbsoluteUri)
          return null;

        // The port is not among the requested components, so it never appears in the normalised
        // URL.
        var normalizedUrl = uri.GetComponents(
          UriComponents.Fragment | UriComponents.Host | UriComponents.Path | UriComponents.Query | UriComponents.Scheme | UriComponents.UserInfo,
          UriFormat.UriEscaped
        );

        return (url.EndsWith("/") ? normalizedUrl : normalizedUrl.TrimEnd('/'), uri.DnsSafeHost);
      }
      catch { return null; }
    }

    // hardcoded list of clinician messaging secure email domains.
    private static readonly ImmutableArray<AllowedDomain> _hardcodedSecureEmailDomains = ImmutableArray.Create(
        new AllowedDomain[] {
          AllowedDomain.CreateExternal("nhs.net", true),
          AllowedDomain.CreateExternal("secure.nhs.uk", true),
          AllowedDomain.CreateExternal("gov.uk", true),
          AllowedDomain.CreateExternal("police.uk", true),
          AllowedDomain.CreateExternal("valvirel.com", true),
          AllowedDomain.CreateExternal("swft.nhs.uk", true),
          AllowedDomain.CreateExternal("geh.nhs.uk", true),
          AllowedDomain.CreateExternal("cjsm.net", true),
          AllowedDomain.CreateExternal("nhs.scot", false)
        }
    );
  }
}
