/*
 * Response shapes for listing org node invites: each entry pairs an invite id with its org node
 * details, and a wrapper holds the entries in an immutable array.
 */
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public record AllOrgNodeInviteResponse(
        int OrgNodeInviteId,
        OrgNodeDetails OrgNode
    );
   
    public class AllOrgNodeInvitesResponse
    {
        public AllOrgNodeInvitesResponse(ImmutableArray<AllOrgNodeInviteResponse> invites)
        {
            Invites = invites;
        }

        public ImmutableArray<AllOrgNodeInviteResponse> Invites { get; }
    }
}
