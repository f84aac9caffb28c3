/*
 * Response shapes for listing workspace invites: each entry holds an invite id, the inviting user
 * as a string and the workspace details. A wrapper holds the entries in an immutable array. Both
 * types set their values once through the constructor and expose only getters, so the values
 * cannot be changed afterwards.
 */
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class AllWorkspacesInviteResponse
    {
        public AllWorkspacesInviteResponse(
            int workspaceInviteId,
            string invitedByUser,
            WorkspaceInviteWorkspace workspace
        )
        {
            WorkspaceInviteId = workspaceInviteId;
            InvitedByUser = invitedByUser;
            Workspace = workspace;
        }
        public int WorkspaceInviteId { get; }
        
        public string InvitedByUser { get; }
        
        public WorkspaceInviteWorkspace Workspace { get; }        
    }
    
    public class AllWorkspacesInvitesResponse
    {
        public AllWorkspacesInvitesResponse(ImmutableArray<AllWorkspacesInviteResponse> invites)
        {
            Invites = invites;
        }

        public ImmutableArray<AllWorkspacesInviteResponse> Invites { get; }
    }
}
