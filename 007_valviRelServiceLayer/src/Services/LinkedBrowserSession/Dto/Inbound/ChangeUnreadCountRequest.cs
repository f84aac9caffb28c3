/*
 * Immutable inbound payload for an unread-count change; the user, workspace and per-team counts
 * are each nullable, so a message may carry any subset of them.
 */
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound
{
    public class ChangeUnreadCountRequest
    {
        public ChangeUnreadCountRequest(int? user, int? workspace, ImmutableArray<TeamUnreadCountWrapper>? teams)
        {
            User = user;
            Workspace = workspace;
            Teams = teams;
        }

        public int? User { get; }
        public int? Workspace { get; }
        public ImmutableArray<TeamUnreadCountWrapper>? Teams { get; }
    }
}
