/*
 * Declares an async demographics fetch that also pushes to the server for a workspace.
 */
using System.Threading.Tasks;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IPatientDemographicsService
    {
        Task<MaterialisedPatientDemographics> FetchDemographicsAndPushToServer(
            int workspaceId, PatientIdentity patientIdentity);

        /// <summary>
        /// Takes no workspace id and returns IPatientDemographics synchronously.
        /// </summary>
        IPatientDemographics FetchPatientDemographics(PatientIdentity patientIdentity);
    }
}
