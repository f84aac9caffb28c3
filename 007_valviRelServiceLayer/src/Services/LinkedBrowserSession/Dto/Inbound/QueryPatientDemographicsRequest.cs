/*
 * Demographics query for one patient, with an optional flag for pushing the result to the server.
 */
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class QueryPatientDemographicsRequest(
    PatientExternalIdentityDto patientExternalIdentityDto,
    bool? pushToServer) :
    PatientIdentityRequest(patientExternalIdentityDto)
{
    /// <summary>
    /// Null means the sender left the flag out, which is different from sending false.
    /// </summary>
    public bool? PushToServer { get; } = pushToServer;
}
