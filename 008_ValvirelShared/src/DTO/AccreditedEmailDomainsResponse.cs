/*
 * Carries the email-domain rules sent to clients: the accredited domains used to judge secure
 * addresses and replies, and the contacts whose secure reply conversations are hidden.
 * AllowedDomain is a read-only copy of Classes.AllowedDomain. It is built either from that shared
 * type or, through the JSON constructor, from serialized name and flag values.
 */
using System.Collections.Immutable;

namespace valviRel.Shared.DTO
{
  public class AccreditedEmailDomainsResponse
  {
    // For secure email access and replies
    public ImmutableArray<AllowedDomain> AccreditedEmailDomains { get; }

    // Contacts to hide any secure email reply conversations from
    public ImmutableArray<BlockedContact> BlockedContacts { get; }

    /// <summary>
    /// Stores both arrays exactly as given, so a default ImmutableArray passed in stays default
    /// rather than becoming empty.
    /// </summary>
    public AccreditedEmailDomainsResponse(ImmutableArray<AllowedDomain> accreditedEmailDomains, ImmutableArray<BlockedContact> blockedContacts)
    {
      AccreditedEmailDomains = accreditedEmailDomains;
      BlockedContacts = blockedContacts;
    }
  }
  public class BlockedContact
  {
    public BlockedContact(string email)
    {
      Email = email;
    }
    public string Email { get; }
  }

  public class AllowedDomain
  {
    public AllowedDomain(Classes.AllowedDomain domain)
    {
      Name = domain.Name;
      IsExternal = domain.IsExternal;
      AllowSubdomains = domain.AllowSubdomains;
    }

    // json constructor
    [System.Text.Json.Serialization.JsonConstructor]
    public AllowedDomain(string name, bool allowSubdomains, bool isExternal)
    {
      Name = name;
      AllowSubdomains = allowSubdomains;
      IsExternal = isExternal;
    }

    public string Name { get; }
    public bool AllowSubdomains { get; }
    public bool IsExternal { get; }
  }
}
