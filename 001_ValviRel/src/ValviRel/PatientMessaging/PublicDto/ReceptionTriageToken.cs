/*
 * An immutable token holder built with a primary constructor; the patient-initiated identifier is
 * null when it is left out.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

public class ReceptionTriageToken(string token, string? workspacePatientInitiatedIdentifier = null)
{
    public string Token { get; } = token;

    public string? WorkspacePatientInitiatedIdentifier { get; } = workspacePatientInitiatedIdentifier;
}
