/*
 * Carries an optional organisation id and an optional machine identifier for a connection.
 */
namespace Valvirel.Desktop.PublicDto;

#nullable enable

public class ConnectedInfo
{
    public int? OrganisationId { get; set; }
    public string? MachineIdentifier { get; set; }
}
