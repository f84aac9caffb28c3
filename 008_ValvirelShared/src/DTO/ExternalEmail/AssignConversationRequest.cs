/*
 * Names the new assignee either through the legacy user id string or through the id and type pair,
 * with optional notes.
 */
using valviRel.Shared.Classes;

namespace valviRel.Shared.DTO.ExternalEmail;

public class AssignConversationRequest
{
    [Legacy("Use assigneeId/assigneeType instead")]
    public string NewAssigneeUserId { get; set; }
    public int? AssigneeId { get; set; }
    public AssigneeType? AssigneeType { get; set; }
    public string Notes { get; set; }
}
