/*
 * Outbound result of a workspace switch, giving the source and target workspace ids and the
 * resulting change status. Unlike the inbound request, both ids are non-nullable.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

public class WorkspaceChangeResponse(
    int fromWorkspaceId,
    int toWorkspaceId,
    WorkspaceChangeStatus changeStatus)
{
    public int FromWorkspaceId { get; } = fromWorkspaceId;

    public int ToWorkspaceId { get; } = toWorkspaceId;

    public WorkspaceChangeStatus ChangeStatus { get; } = changeStatus;
}
