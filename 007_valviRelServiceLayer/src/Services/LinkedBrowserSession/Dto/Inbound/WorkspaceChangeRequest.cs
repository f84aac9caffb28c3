/*
 * Inbound payload naming the workspace to switch to, where null means unspecified.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class WorkspaceChangeRequest
{
    public int? WorkspaceId { get; set; }
}
