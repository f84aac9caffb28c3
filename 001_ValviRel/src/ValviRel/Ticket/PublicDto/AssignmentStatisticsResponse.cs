/*
 * Immutable response that carries per-assignee statistics; the array is stored exactly as passed,
 * with no copy and no default check.
 */
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class AssignmentStatisticsResponse
    {
        public ImmutableArray<AssigneeData> AssigneeData { get; }

        public AssignmentStatisticsResponse(ImmutableArray<AssigneeData> assigneeData)
        {
            this.AssigneeData = assigneeData;
        }
    }
}
