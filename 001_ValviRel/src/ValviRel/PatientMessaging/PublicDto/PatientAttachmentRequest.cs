/*
 * An immutable request for one patient attachment, identified by document id and patient token,
 * with an optional organisation id; every value is set through the constructor.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

public class PatientAttachmentRequest
{
    public PatientAttachmentRequest(string documentUrlId, int? organisationId, string patientToken)
    {
        DocumentUrlId = documentUrlId;
        OrganisationId = organisationId;
        PatientToken = patientToken;
    }

    public string DocumentUrlId { get; }
    public int? OrganisationId { get; }
    public string PatientToken { get; }
}
