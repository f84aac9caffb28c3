using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Enums;

namespace valviRel.ServiceLayer.Interfaces
{
    /// <summary>
    /// Launches patient triage for a patient chosen by a caller-supplied async selector.
    /// </summary>
    public interface IPatientTriageLauncherService
    {
        /// <summary>
        /// Will perform all the setup to launch Patient Triage
        /// </summary>
        /// <param name="selectPatientAction">
        /// Flowing assumptions:
        /// PatientIdentity is given a valid NationalCode
        /// Recepion triage needs the organisationModel to be set up with the correct OrgId and a SignedInUser with CareAid permissions
        /// We don't have LoginType available
        /// </param>
        Task<Result> OpenPatientTriageForSelectedPatient(Func<Task<PatientInfo>> selectPatientAction);
    }
}
