/*
 * Tracks which patient is selected in the principal system, either on demand or through
 * observables of selection and demographics. It can swap to another patient and returns a
 * SwapPatientState. Patient polling can be suspended around an action, and the supported search
 * type is reported.
 */
using System;
using System.Collections.Immutable;

using Valvirel.Library.Extensions;

using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;

namespace valviRel.Domain
{


    public interface ISystemProviderPatient
    {
        WrappedResult<PatientSelection> GetPatientSelectionOnly(bool canUseCachedValue);
        PatientSelectionResult GetPatientSelectionAndDemographics();

        IObservable<WrappedResult<PatientSelection>> GetObservablePatientSelection(bool includeInitial);
        IObservable<WrappedResult<IPatientDemographics>> GetObservablePatientDemographics(bool includeInitial);

        SwapPatientState SwapPatient(PatientIdentity patientIdentity);

        void WithPatientPollSuspension(Action action);

        SearchType GetSupportedSearch();

    }
}
