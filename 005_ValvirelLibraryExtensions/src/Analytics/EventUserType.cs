namespace Valvirel.Library.Extensions.Analytics;

/// <summary>
/// Who caused the event. System and Valvirel are not end users.
/// </summary>
public enum EventUserType
{
    Patient,
    HealthcareProfessional,
    System,
    Valvirel,
    ValvirelCollaborator,
    Admin,
}
