using System;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.SystemProvider;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// Opens patient triage for the patient the caller selects, in the organisation the user is
    /// signed in to, with the demographics the clinical system has cached for that patient.
    /// </summary>
    public class PatientTriageLauncherService : IPatientTriageLauncherService
    {
        private readonly IPatientTriageService _patientTriageService;
        private readonly IIdentityProvider _identityProvider;
        private readonly IPatientDemographicsCache _patientDemographicsCache;

        public PatientTriageLauncherService(IPatientTriageService patientTriageService, IIdentityProvider identityProvider, IPatientDemographicsCache patientDemographicsCache)
        {
            _patientTriageService = patientTriageService;
            _identityProvider = identityProvider;
            _patientDemographicsCache = patientDemographicsCache;
        }

        public async Task<Result> OpenPatientTriageForSelectedPatient(Func<Task<PatientInfo>> selectPatientAction)
        {
            var patient = await selectPatientAction();
            // Selection cancelled: nothing to open.
            if (patient is null)
                return Result.Fail("No patient selected");

            var organisation = _identityProvider.GetOrganisation();
            var demographics = _patientDemographicsCache.GetCachedDemographics(patient.PatientIdentity);
            var token = await _patientTriageService.GetPatientDemographicsToken(organisation, patient.PatientIdentity, demographics);
            return token.Success
                ? _patientTriageService.OpenPatientTriage(organisation, token.Result)
                : token;
        }
    }
}
