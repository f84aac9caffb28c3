/*
 * Caches patient demographics under a structural-equality key of the patient's identifiers,
 * storing each entry as a lazy result paired with the time it was retrieved. A lookup scans every
 * entry for a successful result naming the same patient and takes the most recently retrieved one.
 * On a miss, a caller-supplied request runs through a lazy inserted with GetOrAdd. Direct
 * registrations, and fetches newly added by the current call that succeed, tick a subject, so
 * observers rebuild the recent-patient list.
 */
using valviRel.Domain;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;

namespace valviRel.SystemProvider
{
    public class PatientDemographicsCache : IPatientDemographicsCache, IDisposable
    {
        private readonly ISystemCalls _systemCalls;
        /// <summary>
        /// Values are Lazy so the request runs when the Value of the winning GetOrAdd entry is
        /// read, not when the entry is created.
        /// </summary>
        private readonly ConcurrentDictionary<CollectionKey<IPatientIdentifer>, Lazy<(WrappedResult<IPatientDemographics> Result, DateTime DateRetrieved)>> _mapRecentPatients = new ConcurrentDictionary<CollectionKey<IPatientIdentifer>, Lazy<(WrappedResult<IPatientDemographics> Result, DateTime DateRetrieved)>>();
        private readonly DisposeSafeSubject<Unit> _subjectRecentPatientChange = DisposeSafe.CreateSubject<Unit>();

        public PatientDemographicsCache(ISystemCalls systemCalls)
        {
            _systemCalls = systemCalls;
        }

        public IPatientDemographics GetCachedDemographics(PatientIdentity identifier)
        {
            return _GetCachedPatientDemographics(identifier);
        }

        public WrappedResult<IPatientDemographics> GetCachedOrRequestPatientDemographics(PatientIdentity identity, Func<PatientIdentity, WrappedResult<IPatientDemographics>> fnRequestDemographics)
        {
            var cachedDemographics = _GetCachedPatientDemographics(identity);
            // Null means no successful cached entry matches, so the supplied request function is
            // called.
            if (cachedDemographics == null) return _PerformGetDemographicsAndCache(identity, fnRequestDemographics);
            return WrappedResult.Create(cachedDemographics);
        }

        public IObservable<ImmutableList<IPatientDemographics>> GetObservableRecentPatients(bool includeInitial)
        {
            var observableRecentPatients = DisposeSafe.SafeObservable(_subjectRecentPatientChange);
            // StartWith emits one Unit at once, so a new subscriber gets the current list before
            // any change.
            return (includeInitial ? observableRecentPatients.StartWith(Unit.Instance) : observableRecentPatients)
                .Select(_ => _GetRecentPatients());
        }

        public void RegisterRecentPatient(IPatientDemographics patient)
        {
            var identity = patient?.PatientIdentity;
            if (identity == null) return;
            // The entry is built eagerly and evaluated so IsValueCreated is true and it appears in
            // the recent list; it replaces any entry under the same key.
            var item = LazyHelper.CreateEager((WrappedResult.Create(patient), _systemCalls.DateTimeNow), true);
            LazyHelper.Evaluate(item);
            _mapRecentPatients[identity.GetStructuralEquality()] = item;
            DisposeSafe.TickUnit(_subjectRecentPatientChange);
        }

        public void ClearPatient(PatientIdentity identity)
        {
            // Keys are copied to an array before removal. Matching uses IdentifiesSamePatient
            // rather than key equality, so entries stored under other identifier sets for the same
            // patient are also removed.
            _mapRecentPatients.Keys.Where(key => PatientIdentity.IdentifiesSamePatient(key.Items, identity.Identifers)).ToImmutableArray()
                .ForEach(k => _mapRecentPatients.TryRemove(k, out _));
        }

        public void Dispose()
        {
            _subjectRecentPatientChange.Dispose();
        }

        private IPatientDemographics _GetCachedPatientDemographics(PatientIdentity systemIdentifier)
        {
            // Reading Value here forces any pending lazy to evaluate, which can run its request.
            var item = _mapRecentPatients.Values.Select(x => x.Value)
                .Where(x => x.Result.Success && x.Result.Result.PatientIdentity.IdentifiesSamePatient(systemIdentifier))
                .OrderByDescendingSafe(x => x.DateRetrieved)
                .FirstOrDefaultStruct();
            if (!item.HasValue) return null;
            return item.Value.Result?.Result;
        }

        private ImmutableList<IPatientDemographics> _GetRecentPatients()
        {
            // Unevaluated lazies are skipped, so building this list never triggers a request.
            return _mapRecentPatients.Values.Where(x => x.IsValueCreated).Select(x => x.Value)
                .Where(x => x.Result.Success)
                .OrderByDescendingSafe(x => x.DateRetrieved)
                .Select(x => x.Result.Result).FilterNotNullImmutableList();
        }

        private WrappedResult<IPatientDemographics> _PerformGetDemographicsAndCache(PatientIdentity identity, Func<PatientIdentity, WrappedResult<IPatientDemographics>> fnRequestDemographics)
        {
            var errorFunc = FuncCreator<string>.Build((string error) => SystemProviderResult.Fail<IPatientDemographics>(SystemProviderStateType.Error, error, MessageType.ElectronicHealthRecordServiceError));
            var key = identity.GetStructuralEquality();
            Lazy<(WrappedResult<IPatientDemographics> Result, DateTime DateRetrieved)> item = null;
            // The variable is declared first so the lambda can re-store this same lazy under a new
            // key.
            item = LazyHelper.Create(() =>
            {
                var result = fnRequestDemographics(identity);
                var dateRetrieved = _systemCalls.DateTimeNow;

                // On failure the key is removed so a later call retries, while callers sharing
                // this lazy still receive the failure.
                if (result?.Success != true)
                {
                    _mapRecentPatients.TryRemove(key, out _);
                    return (result ?? errorFunc("Null result"), dateRetrieved);
                }
                
                var patientIdentity =result.Result?.PatientIdentity;
                if (patientIdentity == null)
                {
                    _mapRecentPatients.TryRemove(key, out _);
                    return (errorFunc("Invalid result"), dateRetrieved);
                }

                // When the returned identity differs from the requested one, the entry moves to
                // the returned identity's key. For example, a request by one identifier whose
                // result carries two identifiers is re-keyed under both.
                var keyMultiple = patientIdentity.GetStructuralEquality();
                if (keyMultiple.NotEqualsSafe(key))
                {
                    _mapRecentPatients[keyMultiple] = item;
                    _mapRecentPatients.TryRemove(key, out _);
                }
                return (result, dateRetrieved);

            }, true);
            // If another call added this key first, its lazy is returned and this one is
            // discarded.
            var itemAdd = _mapRecentPatients.GetOrAdd(key, _ => item);
            var demographics = itemAdd.Value.Result;
            // The tick fires only if this call's lazy was inserted and its result succeeded.
            if (itemAdd == item && demographics.Success)
                DisposeSafe.TickUnit(_subjectRecentPatientChange);
            return demographics;
        }
    }
}
