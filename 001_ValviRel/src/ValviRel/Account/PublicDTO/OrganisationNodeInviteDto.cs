/*
 * Immutable value-type record for an invite to an organisation node. Equality compares all eleven
 * fields, and the respondent fields are nullable.
 */
namespace Valvirel.Account.PublicDto;

public readonly record struct OrganisationNodeInviteDto(
    int InviteId,
    int OrganisationNodeId,
    string? InviteeEmailAddress,
    string? ValvirelEmployeeEmail,
    string? RespondedByValvirelEmployeeEmail,
    DateTimeOffset InvitedAt,
    OrganisationNodeUserRole InviteeUserRole,
    OrganisationNodeUserInviteStatus InviteStatus,
    DateTimeOffset? RespondedAt,
    int? RespondedBy,
    DateTimeOffset ExpiresAt
);
