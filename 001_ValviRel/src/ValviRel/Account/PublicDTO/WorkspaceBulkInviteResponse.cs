/*
 * Returns one status per invited address, each status written as its enum name rather than its
 * number.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public record WorkspaceBulkInviteResponse(BulkInviteResponseItem[] Invites);

    public record BulkInviteResponseItem(string EmailAddress, [property: JsonConverter(typeof(JsonStringEnumConverter))] BulkInviteItemStatus ItemStatus);
}
