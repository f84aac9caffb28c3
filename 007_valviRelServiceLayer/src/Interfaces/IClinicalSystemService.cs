/*
 * Declares the contract for the principal clinical system. It covers detecting the system type,
 * first-time registration, restarting the system provider or the computer, initialisation, and
 * following connection, patient and state changes. Most state is exposed as IObservable streams,
 * and several take a withInitialValue flag that defaults to true. Patient search has two variants,
 * one returning demographics and one returning PatientInfo, both wrapped in WrappedResult.
 * Swapping the selected patient returns a SwapPatientState.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;
using NoneSelectedReason = valviRel.Shared.MedicalRecord.NoneSelectedReason;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IClinicalSystemService
    {
        PrincipalSystemType DetectPrincipalSystemType();
        bool HasActiveLocalClinicalSystemConnection();

        IObservable<PrincipleSystemBasicOrganisation> GetPrincipalSystemBasicOrganisation();
        IObservable<bool> GetObservableCanWriteToRecord();
        RegistrationResult TryFirstTimeRegister();

        Task<Result> RestartSystemProvider();
        Task<Result> RestartComputer();
        IObservable<InitialisationStage> InitialiseSystem();
        IObservable<Unit> GetObservableInitialiseSuccess(bool withInitialValue = true);
        IObservable<ProviderStateChange> GetObservableStateChanges();

        /// <summary>
        /// PatientIdentity is written with its full namespace so that it resolves to the
        /// Shared.Patient type.
        /// </summary>
        IObservable<valviRel.Shared.Patient.PatientIdentity> GetObservablePatientChange(bool withInitialValue = true);

        IObservable<PatientInfo> GetObservableCurrentPatient();
        IObservable<ProviderStateResult<ProviderCurrentPatientResult>> GetObservableCurrentPatientDemographics();
        IObservable<ProviderStateResult<ProviderCurrentPatientIdentityResult>> GetObservableCurrentPatientIdentity();
        IObservable<ProviderConnectionChange> GetObservableProviderConnection();

        Task<bool> RefreshCurrentPatientMedicalRecord();
        SwapPatientState SwapPatientInSystemProvider(valviRel.Shared.Patient.PatientIdentity patientIdentity);

        SearchType GetSupportedSearchType();
        /// <summary>
        /// Both search methods take the same SearchParams and are synchronous, unlike most members
        /// here, which are observables or Tasks.
        /// </summary>
        WrappedResult<ImmutableArray<IPatientDemographics>> SearchPatientDemographics(SearchParams query);
        WrappedResult<ImmutableArray<PatientInfo>> SearchPatients(SearchParams query);

        IObservable<(bool, PatientVoipDetails)> GetObservableVoipDetails();
        void FetchCurrentPatientDemographicsIfNotCached();
        PatientInfo GetCurrentPatientWithDemographics();
        /// <summary>
        /// NoneSelectedReason resolves through the alias at the top of the file to the
        /// Shared.MedicalRecord type, and each stream element is nullable.
        /// </summary>
        IObservable<NoneSelectedReason?> GetObservableNoneSelectedReason(bool withInitialValue = true);
    }
}
