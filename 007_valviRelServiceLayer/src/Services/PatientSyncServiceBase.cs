/*
 * Shared base for patient sync services that adds a patient provider and a per-patient attempt
 * tracker on top of SyncServiceBase. Derived services call WorkTracker.CanAttemptSyncWork before
 * contacting the clinical system and RegisterGetFromPrincipalSystemAttempt afterwards. The tracker
 * keeps a rolling window of those attempts and prunes it on each registration. The window length
 * and the failure limit come from overridable properties, which are read when the tracker is first
 * used.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using valviRel.Domain;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    public abstract class PatientSyncServiceBase<TSyncWork> : SyncServiceBase<TSyncWork>
        where TSyncWork : SyncWorkDto
    {
        private readonly Lazy<AttemptedDemographicWorkTracker> _lazyWorkTracker;
        protected readonly IPatientProvider _patientProvider;

        protected AttemptedDemographicWorkTracker WorkTracker => _lazyWorkTracker.Value;

        /// <summary>
        /// Despite the name, this caps failed attempts within PerPatientWorkAttemptPeriod, which is
        /// one day only when not overridden.
        /// </summary>
        protected abstract int MaxPerPatientRequestsPerDay { get; }
        protected virtual TimeSpan PerPatientWorkAttemptPeriod { get; } = TimeSpan.FromDays(1);

        protected PatientSyncServiceBase(
            IOrganisationClient organisationClient,
            IApiClient apiClient,
            IPatientProvider patientProvider,
            IClinicalSystemProvider clinicalSystemProvider,
            ISchedulerProvider schedulerProvider,
            IIdentityProvider identityProvider,
            ISystemCalls systemCalls,
            IReadAppSettings appSettings,
            IPatientSyncAuditor auditor)
            : base(
                organisationClient,
                apiClient,
                clinicalSystemProvider,
                schedulerProvider,
                identityProvider,
                systemCalls,
                appSettings,
                auditor)
        {
            _patientProvider = patientProvider;

            // Deferred so the tracker reads the derived class's MaxPerPatientRequestsPerDay and
            // PerPatientWorkAttemptPeriod on first access to WorkTracker rather than in this
            // constructor.
            _lazyWorkTracker = LazyHelper.Create(() =>
                new AttemptedDemographicWorkTracker(systemCalls, MaxPerPatientRequestsPerDay, PerPatientWorkAttemptPeriod), true);
        }

        protected class AttemptedDemographicWorkTracker
        {
            private readonly ISystemCalls _systemCalls;
            private readonly int _maxPerPatientRequests;
            private readonly TimeSpan _workAttemptPeriod;
            /// <summary>
            /// Each entry is one attempt: the patient, when it was registered and whether it
            /// succeeded. The array is replaced, never mutated, on each registration.
            /// </summary>
            private ImmutableArray<(PatientIdentity patient, DateTime requestTime, bool isSuccess)> _tracked;

            public AttemptedDemographicWorkTracker(ISystemCalls systemCalls, int maxPerPatientRequests, TimeSpan workAttemptPeriod)
            {
                _systemCalls = systemCalls;
                _maxPerPatientRequests = maxPerPatientRequests;
                _workAttemptPeriod = workAttemptPeriod;
                _tracked = ImmutableArray<(PatientIdentity patient, DateTime requestTime, bool isSuccess)>.Empty;
            }

            /// <summary>
            /// Example with a limit of 100 and a 15 minute window: 99 failures and no success in
            /// the window allow another attempt, while a 100th failure or any success refuses it
            /// until those entries age out. Entries exactly at the window start are excluded here.
            /// </summary>
            public bool CanAttemptSyncWork(PatientIdentity patientIdentity)
            {
                var periodStart = _GetAttemptPeriodStart();
                var workForPatientWithinPeriod = _tracked.FilterToImmutableArray(x =>
                    x.Item1.IdentifiesSamePatient(patientIdentity) &&
                    x.Item2 > periodStart);

                if (workForPatientWithinPeriod.None(x => x.isSuccess))
                {
                    return workForPatientWithinPeriod.Count(x => !x.isSuccess) < _maxPerPatientRequests;
                }

                return false;
            }

            /// <summary>
            /// Uses the configured period; with a 15 minute period it covers only
            /// the last 15 minutes.
            /// </summary>
            public bool FailedOnAllPreviousAttemptsWithinPeriod(PatientIdentity patientIdentity)
            {
                var periodStart = _GetAttemptPeriodStart();
                var workForPatientWithinPeriod = _tracked.FilterToImmutableArray(x =>
                    x.Item1.IdentifiesSamePatient(patientIdentity) &&
                    x.Item2 > periodStart);

                // An empty window gives false, so a patient never tried does not count as having
                // failed.
                return workForPatientWithinPeriod.Length > 0 && workForPatientWithinPeriod.None(x => x.isSuccess);
            }

            public void RegisterGetFromPrincipalSystemAttempt(PatientIdentity patient, bool isSuccess)
            {
                var periodStart = _GetAttemptPeriodStart();
                // Entries older than the window start are dropped first, so the array holds only
                // the current window of attempts plus the new one.
                _tracked = ImmutableCollectionsMarshal.AsImmutableArray(
                                _tracked
                                .Where(x => x.Item2 >= periodStart)
                                .ConcatItems((patient, _systemCalls.DateTimeNow, isSuccess))
                                .ToArray());
            }

            private DateTime _GetAttemptPeriodStart() => _systemCalls.DateTimeNow.Add(-_workAttemptPeriod);
        }
    }
}
