/*
 * Builds a principal-system object bound to one fixed organisation, with a factory that captures
 * the shared dependencies once and supplies only the organisation per call. The object never
 * reports a selected patient, and its change streams complete without values. Patient swapping and
 * active problems fail as not implemented. Demographics come from the base class lookup.
 * Registration picks a logon from the current user's organisation details, matched to the fixed
 * organisation's national code.
 */
using System;
using System.Linq;
using System.Threading;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.SystemProvider.ALTATEC.GPSoC;

namespace valviRel.SystemProvider.ALTATEC
{
    public class AltatecGPSoCPrincipleSystemFixedServerOnlyFactory : IAltatecGPSoCPrincipleSystemFixedServerOnlyFactory
    {
        /// <summary>
        /// Built once in the constructor and closes over every dependency, so Create only has to
        /// pass the organisation.
        /// </summary>
        private readonly Func<IAltatecSystemOrganisation, AltatecGPSoCPrincipleSystemFixedServerOnly> _fnCreate;

        public AltatecGPSoCPrincipleSystemFixedServerOnlyFactory(ISchedulerProvider schedulerProvider, IStandardTransactionIm standardTransaction, IEntryTransactionIm entryTransactionIm, IAltatecSystemOrganisationLookup organisationLookup, IMedicalCodeProvider medicalCodeProvider, IDrugProvider drugProvider, ISystemCalls systemCalls, IAltatecGPSoCCredentialsProvider altatecGPSoCCredentialsProvider, IReadAppSettings appSettings, IAltatecPollSettings pollSettings, IAltatecGPSoCLogger logger)
        {
            _fnCreate = org => new AltatecGPSoCPrincipleSystemFixedServerOnly(org, schedulerProvider, standardTransaction, entryTransactionIm, organisationLookup, medicalCodeProvider, drugProvider, systemCalls, altatecGPSoCCredentialsProvider, appSettings, pollSettings, logger);
        }

        /// <summary>
        /// Each call builds a new instance, and nothing is cached per organisation.
        /// </summary>
        public IAltatecGPSoCPrincipleSystem Create(IAltatecSystemOrganisation org) => _fnCreate(org);
    }

    public class AltatecGPSoCPrincipleSystemFixedServerOnly : AltatecGPSoCPrincipleSystemBase, IAltatecGPSoCPrincipleSystem, IPrincipalSystemApi
    {
        /// <summary>
        /// The organisation this instance always acts for; registration reads its NationalCode and
        /// CDB.
        /// </summary>
        private readonly IAltatecSystemOrganisation _fixedOrg;

        public AltatecGPSoCPrincipleSystemFixedServerOnly(IAltatecSystemOrganisation fixedOrg, ISchedulerProvider schedulerProvider, IStandardTransactionIm standardTransaction, IEntryTransactionIm entryTransactionIm, IAltatecSystemOrganisationLookup organisationLookup, IMedicalCodeProvider medicalCodeProvider, IDrugProvider drugProvider, ISystemCalls systemCalls, IAltatecGPSoCCredentialsProvider altatecGPSoCCredentialsProvider, IReadAppSettings appSettings, IAltatecPollSettings pollSettings, IAltatecGPSoCLogger logger) : base(schedulerProvider, standardTransaction, entryTransactionIm, organisationLookup, medicalCodeProvider, drugProvider, systemCalls, altatecGPSoCCredentialsProvider, appSettings, pollSettings, logger)
        {
            _fixedOrg = fixedOrg;
        }



        /// <summary>
        /// Empty completes at once with no values, so subscribers never receive a patient-change
        /// notification.
        /// </summary>
        public IObservable<bool> GetObservablePatientChanges(CancellationToken token)
        {
            return System.Reactive.Linq.Observable.Empty<bool>();
        }

        /// <summary>
        /// Also completes at once, so no process-change events are ever pushed.
        /// </summary>
        public IObservable<Unit> GetObservablePrincipalSystemProcessChanged(CancellationToken token)
        {
            return System.Reactive.Linq.Observable.Empty<Unit>();
        }



        /// <summary>
        /// One shared result (none selected, reason None), returned by every patient-selection
        /// method here, so callers never see a current patient.
        /// </summary>
        private static readonly SystemProviderResult<PatientSelection> _patientNoneSelected =
            SystemProviderResult.Create(PatientSelection.CreateNoneSelected(NoneSelectedReason.None));


        public SystemProviderResult<PatientSelection> GetPatientIdentifierPoll()
        {
            return _patientNoneSelected;
        }

        public SystemProviderResult<PatientSelection> GetPatientIdentifier()
        {
            return _patientNoneSelected;
        }

        public SystemProviderResult<IPatientDemographics> GetPatientDemographics(PatientIdentity patientIdentifier)
        {
            // The base helper returns a tuple, and only its first item, the demographics, is
            // passed on to the caller.
            return _GetPatientDemographics(patientIdentifier, "GetPatientDemographics")
                    .MapProvider(x=>x.Item1);//Just return demographics
        }

        public SystemProviderResult<SwapPatientState> SwapPatient(PatientIdentity patientIdentifier)
        {
            return _FailNotImplemented<SwapPatientState>();
        }

        /// <summary>
        /// The cdb argument is ignored.
        /// </summary>
        protected override SystemProviderResult<PatientSelection> _GetCurrentPatient(int cdb)
        {
            return _patientNoneSelected;
        }

        protected override SystemProviderResult<RegistrationResultData> _PerformRegistrationRoutine()
        {
            var nacs = _fixedOrg.NationalCode;

            // Reading Result blocks the calling thread until the asynchronous lookup completes.
            var orgs = _organisationLookup.LoadAltatecOrganisationDetailsForCurrentUser().Result;//Async

            // Keeps organisations with the fixed national code, skips null credential lists, and
            // flattens the rest. It keeps the first credential per logon name and takes the first
            // that passes _ValidateNacsAndUsername. For example, credentials A, B, A yield A then
            // B, which are checked in that order.
            var user = orgs
                .Where(x => x.NationalCode == nacs)
                .Select(x => x.UserCredentials)
                .WhereNotNull()
                .SelectMany(p=>p)
                .DistinctByField(x=>x.GPSoCUserLogOnName) //NOT DISTINCT - user contains credentials [Altatec returns all organisations if one is wrong]
                .FirstOrDefault(x => _ValidateNacsAndUsername(nacs, x.GPSoCUserLogOnName));

            // Null when no organisation matches, none has credentials, or no logon name validates.
            if (user == null)
            {
                return SystemProviderResult.Fail<RegistrationResultData>(SystemProviderStateType.Error, "No Valid Credentials", MessageType.NoGpClinicalSystemCredentials);
            }

            // The national code and CDB come from the fixed organisation, not from the matched
            // lookup entry.
            var result = new RegistrationResultData(
                                nacs, //person org id comes back as (IM organisation section: Organisation id" attribute - Same as "OrganisationProperty NationalCode" currently
                                _fixedOrg.CDB,
                                user.GPSoCUserLogOnName, //include logon name of user used
                                user.GPSoCUserDisplayName,
                                null, //Headers will be taken from api call wrappers 
                                true);
            return SystemProviderResult.Create(result);
        }

        public SystemProviderResult<System.Collections.Immutable.ImmutableArray<valviRel.Shared.MedicalRecord.Problem>> GetActiveProblems(PatientIdentity patientIdentifier)
        {
            // Active problems are not supported for this fixed-server system.
            return _FailNotImplemented<System.Collections.Immutable.ImmutableArray<valviRel.Shared.MedicalRecord.Problem>>();
        }
    }
}
