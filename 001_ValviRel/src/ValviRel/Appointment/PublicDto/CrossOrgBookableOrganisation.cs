namespace valviRel.Appointment.PublicDto;

/// <summary>
/// Represent an Org within the same federation that
/// is available for crossorg booking
/// </summary>
public record CrossOrgBookableOrganisation(string Name, string OdsCode);
