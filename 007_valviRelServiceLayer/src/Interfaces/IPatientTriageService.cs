/*
 * Declares patient triage in two steps. First it gets a reception triage token from the
 * organisation, patient identity and basic demographics, then it opens triage with that
 * organisation and token.
 */
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.PatientMessaging.PublicDto;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IPatientTriageService
    {
        Task<WrappedResult<ReceptionTriageToken>> GetPatientDemographicsToken(OrganisationIdentity organisationId, PatientIdentity patientIdentity, IPatientDemographicsBasic patientDemographics);

        /// <summary>
        /// Synchronous, and returns a Result rather than a task.
        /// </summary>
        Result OpenPatientTriage(OrganisationIdentity organisationIdentity, ReceptionTriageToken token);
    }
}
