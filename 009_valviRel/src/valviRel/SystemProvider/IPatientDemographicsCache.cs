using Valvirel.Library.Extensions;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using System;
using System.Collections.Immutable;

namespace valviRel.SystemProvider
{
    /// <summary>
    /// Holds demographics per patient identity and publishes the recently viewed patients.
    /// </summary>
    public interface IPatientDemographicsCache
    {
        IPatientDemographics GetCachedDemographics(PatientIdentity identifier);
        /// <summary>
        /// Calls the request function only when the cache has no entry for the identity.
        /// </summary>
        WrappedResult<IPatientDemographics> GetCachedOrRequestPatientDemographics(PatientIdentity identity, Func<PatientIdentity, WrappedResult<IPatientDemographics>> fnRequestDemographics);
        /// <summary>
        /// When includeInitial is true, subscribers also get the current list straight away.
        /// </summary>
        IObservable<ImmutableList<IPatientDemographics>> GetObservableRecentPatients(bool includeInitial);
        void RegisterRecentPatient(IPatientDemographics currentPatient);

        /// <summary>
        /// Clear the patient from the cache - Should be done when their state has update e.g: registration details have changed
        /// </summary>
        void ClearPatient(PatientIdentity identity);
    }
}
