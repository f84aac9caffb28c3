/*
 * Outbound progress of a workspace change: Starting, then Complete.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum WorkspaceChangeStatus
    {
        Starting,
        Complete
    }
}
