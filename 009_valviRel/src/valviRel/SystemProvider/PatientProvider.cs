/*
 * Serves patient operations such as demographics, consent, medical records, appointments, searches
 * and attachments by forwarding each call to the principal system API through the provider's
 * PerformOnProvider, with a recent-patients cache alongside. Each use of the provider goes through
 * the thread-access logging wrapper. The two private helpers turn a null result into a failure
 * carrying "Unknown error", so callers get a result object back even when the provider returns
 * null. Demographics lookups go through the cache, successful medical-record reads register the
 * patient as recent, and finishing a patient workflow clears that patient from the cache.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;

namespace valviRel.SystemProvider
{
    public class PatientProvider : IPatientProvider
    {
        readonly PrincipalSystemApiProviderWithThreadAccessLog _principalSystemApiProviderWithLog;
        readonly IPatientDemographicsCache _patientDemographicsCache;

        /// <summary>
        /// A property rather than a field, so the verbose thread check runs again on every access,
        /// once per forwarded call.
        /// </summary>
        private IPrincipalSystemApiProvider _principalSystemApiProvider => _principalSystemApiProviderWithLog.GetProviderWithDispatcherLog();

        public PatientProvider(IPrincipalSystemApiProvider principalSystemApiProvider, IPatientDemographicsCache patientDemographicsCache)
        {
            // The injected provider is wrapped once here, so callers that run on STA threads can
            // be logged each time the provider is used.
            _principalSystemApiProviderWithLog = new PrincipalSystemApiProviderWithThreadAccessLog(principalSystemApiProvider);
            _patientDemographicsCache = patientDemographicsCache;
        }

        public WrappedResult<IPatientDemographics> GetPatientDemographics(PatientIdentity identity)
        {
            // The cache receives a delegate that fetches demographics for a given id from the
            // provider, so fetching is left to the cache. The delegate uses the same
            // null-to-failure fallback as the other calls.
            return _patientDemographicsCache.GetCachedOrRequestPatientDemographics(identity, id => _PerformOnProvider(x => x.GetPatientDemographics(id)));
        }

        public WrappedResult<IConsentRecord> GetConsentRecord(PatientIdentity identifier)
        {
            return _PerformOnProvider(x => x.GetConsentRecord(identifier));
        }

        public WrappedResult<IPatientDemographicsWithConsentRecord> GetPatientDemographicsWithConsentRecord(OrganisationData orgData, PatientIdentity identifier)
        {
            return _PerformOnProvider(x => x.GetPatientDemographicsWithConsentRecord(orgData, identifier));
        }

        public WrappedResult<IMedicalRecord> GetMedicalRecord(PatientIdentity identifier)
        {
            var result = _PerformOnProvider(x => x.GetMedicalRecord(identifier));

            // When the result is a failure, the cache is left untouched and the failed result is
            // returned as it is.
            if (result.Success)
            {
                //only register patient if successful - don't want to record failed attempts.
                _patientDemographicsCache.RegisterRecentPatient(result.Result.PatientDemographics);
            }

            return result;
        }

        public WrappedResult<RawMedicalRecord> GetMedicalRecordRaw(OrganisationData orgData, PatientIdentity identifier)
        {
            return _PerformOnProvider(x => x.GetMedicalRecordRaw(orgData, identifier));
        }

        public Result WriteToRecord(OrganisationData orgData, PatientIdentity patientId,
            CreateConsultation domainConsultation, bool isBackgroundProcess)
        {
            return _PerformOnProvider(x => x.WriteToRecord(orgData, patientId, domainConsultation, isBackgroundProcess));
        }

        public Result CancelAppointment(OrganisationData orgData, PatientIdentity patientId, string appointmentId)
        {
            return _PerformOnProvider(x => x.CancelAppointment(orgData, patientId, appointmentId));
        }

        public Result BookAppointment(OrganisationData orgData, PatientIdentity patientId, BookableAppointmentSlot slot, string bookingNote)
        {
            return _PerformOnProvider(x => x.BookAppointment(orgData, patientId, slot, bookingNote));
        }

        public void RegisterRecentPatient(IPatientDemographics patientDemographics)
        {
            // A null value is dropped without any effect, so callers may pass demographics that
            // could be missing.
            if (patientDemographics != null)
            {
                _patientDemographicsCache.RegisterRecentPatient(patientDemographics);
            }
        }

        public void OnPatientWorkflowFinished(PatientIdentity identity)
        {
            // Removes the cache entry for this identity, so the next demographics lookup for the
            // patient goes back through the cache's request path.
            _patientDemographicsCache.ClearPatient(identity);
        }

        public WrappedResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(SearchParams searchParams)
        {
            return _PerformOnProvider(x => x.SearchPatients(searchParams));
        }

        public WrappedResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(OrganisationData orgData, PatientIdentity identity)
        {
            return _PerformOnProvider(x => x.GetPatientDemographicsWithRegistration(orgData, identity));
        }

        public IObservable<ImmutableList<IPatientDemographics>> GetObservableRecentPatients(bool includeInitial)
        {
            // Passes the cache's observable straight through; includeInitial is forwarded
            // unchanged.
            return _patientDemographicsCache.GetObservableRecentPatients(includeInitial);
        }

        public WrappedResult<ICodedRecord> GetCodedRecord(PatientIdentity identity)
        {
            return _PerformOnProvider(x => x.GetCodedRecord(identity));
        }

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(DateTime startFromDate)
        {
            return _PerformOnProvider(x => x.GetChangedPatientsDemographics(startFromDate));
        }

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(DateTime startFromDate)
        {
            return _PerformOnProvider(x => x.GetChangedPatientsMedicalRecords(startFromDate));
        }

        /// <summary>
        /// lastPatient and number are forwarded unchanged; how they page through patients is
        /// decided by the principal system API.
        /// </summary>
        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(PatientIdentity lastPatient, int number)
        {
            return _PerformOnProvider(x => x.GetPatientSequence(lastPatient, number));
        }

        public PrincipalSystemFeatureState CanGetAttachments(PatientIdentity patientIdentity)
        {
            // Calls the provider directly rather than through the helpers, so there is no "Unknown
            // error" fallback here.
            return _principalSystemApiProvider.IsOptionalFeatureSupported(PrincipalSystemOptionalFeature.GetAttachments, patientIdentity);
        }

        public WrappedResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(PatientIdentity identity)
        {
            return _PerformOnProvider(x => x.GetAttachments(identity));
        }

        public WrappedResult<Attachment> GetAttachment(PatientIdentity identity, string documentId)
        {
            return _PerformOnProvider(x => x.GetAttachment(identity, documentId));
        }

        /// <summary>
        /// Used by every call that returns a value, so a null from PerformOnProvider becomes an
        /// unsuccessful WrappedResult whose payload is default(T).
        /// </summary>
        WrappedResult<T> _PerformOnProvider<T>(Func<IPrincipalSystemApi, WrappedResult<T>> fnPerform)
        {
            var result = _principalSystemApiProvider.PerformOnProvider(fnPerform);

            if (result == null)
            {
                result = new WrappedResult<T>(false, "Unknown error", null, default);
            }

            return result;
        }

        /// <summary>
        /// The overload for calls without a payload; a null becomes Result.Fail("Unknown error").
        /// </summary>
        Result _PerformOnProvider(Func<IPrincipalSystemApi, Result> fnPerform)
        {
            return _principalSystemApiProvider.PerformOnProvider(fnPerform) ?? Result.Fail("Unknown error");
        }
    }
}
