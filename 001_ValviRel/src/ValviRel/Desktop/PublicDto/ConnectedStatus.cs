/*
 * Describes one connection status update: a status kind plus an optional organisation, a single
 * user to notify and a machine identifier.
 */
namespace Valvirel.Desktop.PublicDto;

#nullable enable

public class ConnectedStatus
{
    public enum StatusType
    {
        /// <summary>
        /// None is the first member, so a new ConnectedStatus whose Status is never set reads as
        /// None.
        /// </summary>
        None,
        StatusUpdateActive,
        StatusUpdateIdle,
    }

    public StatusType Status { get; set; }
    public int? OrganisationId { get; set; }
    public string? NotifySingleUserId { get; set; }
    public string? MachineIdentifier { get; set; }
}
