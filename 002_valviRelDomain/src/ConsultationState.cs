/*
 * Holds the state of one consultation: the patient advice status chosen so far, the consultation
 * items (coded comments) generated from it, and a record of attempted send actions. Items and
 * advice status live together in one ConsultationStateCommandStackData that is swapped as a whole,
 * so CaptureStateData and ApplyStateData can save and restore it. System context and send attempts
 * live in NonReversibleState, which those two calls leave alone. Public updates go through
 * _PerformTrackedAction, which changes state under _lock and afterwards pushes PatientAdviceStatus
 * to observers. Send-result changes are pushed from AttemptedSendActionsState, and
 * ConsultationStateFinished disposes both subjects.
 */
using Valvirel.Library.Extensions;
using Valvirel.PatientMessaging.PublicDto;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Subjects;
using valviRel.Shared.MedicalRecord;
using Serilog;
using static Valvirel.Library.Extensions.ImmutableExtensions;
using static Valvirel.Library.Extensions.CallerNameHelper;

namespace valviRel.Domain
{
    public class ConsultationState : IConsultationState, IWriteConsultationState
    {
        /// <summary>
        /// Guards reads and replacements of _stateData made through _PerformLocked; subject pushes
        /// happen after it is released.
        /// </summary>
        private readonly object _lock;

        /// <summary>
        /// One group key per source of generated items. UpdatePatientAdviceStatus rebuilds the
        /// message, Florey, video-consult and booking-link groups, and AddAttemptedAction rebuilds
        /// the patient-advice group.
        /// </summary>
        private static readonly RepositoryGroupKey _repoPatientAdvice = RepositoryGroupKey.Create(CallerName());
        private static readonly RepositoryGroupKey _repoMessageCodes = RepositoryGroupKey.Create(CallerName());
        private static readonly RepositoryGroupKey _repoFloreyCodes = RepositoryGroupKey.Create(CallerName());
        private static readonly RepositoryGroupKey _repoVideoConsultCodes = RepositoryGroupKey.Create(CallerName());
        private static readonly RepositoryGroupKey _repoBookingLinkCodes = RepositoryGroupKey.Create(CallerName());

        private readonly IMedicalCodeProvider _codeProvider;
        private readonly ISystemCallsTasks _systemCallsTasks;

        private readonly NonReversibleState _nonReversibleState;
        /// <summary>
        /// The status as built at construction, kept so HasChanged can compare the current advice
        /// against it.
        /// </summary>
        private readonly PatientAdviceStatus _snapshotInitialAdviceStatus;

        /// <summary>
        /// Replaced and never edited in place, so an instance handed out by CaptureStateData keeps
        /// its values and can later be restored by ApplyStateData.
        /// </summary>
        private ConsultationStateCommandStackData _stateData;

        // Reactive subjects for start / finishing events
        private readonly DisposeSafeSubject<PatientAdviceStatus> _patientAdviceStatusSubject;
        private readonly DisposeSafeSubject<SentAdviceStateActionSet> _sendAdviceStatusSubject;

        /// <summary>
        /// ConsultationStateFinished disposes both subjects through this list.
        /// </summary>
        private ImmutableArray<IDisposable> _GetAllSubjectFinishActions() =>
            ImmutableArray.ToImmutableArray(new IDisposable[]
            {
                _patientAdviceStatusSubject,
                _sendAdviceStatusSubject
            });

        /// <summary>
        /// Reads through the current _stateData, so it always sees the latest swapped record.
        /// </summary>
        private ConsultationItemRepositories _consultationItems => _stateData.ConsultationItems;

        /// <summary>
        /// Collects which notifications an action needs, so they can be fired after the lock is
        /// left.
        /// </summary>
        private class SubjectTracker
        {
            public bool PatientAdviceChange { get; private set; }
            public void RaisePatientAdvice() => PatientAdviceChange = true;
            /// <summary>
            /// Sets the same flag as RaisePatientAdvice, so both lead to a single push of
            /// PatientAdviceStatus.
            /// </summary>
            public void RaiseAllChanges() => PatientAdviceChange = true;
        }

        /// <summary>
        /// An immutable pair of items and advice status; one instance is the unit saved and
        /// restored by the command stack.
        /// </summary>
        private class ConsultationStateCommandStackData : ICommandStackData
        {
            public ConsultationStateCommandStackData(
                ConsultationItemRepositories consultationItems,
                PatientAdviceStatus patientAdviceStatus)
            {
                ConsultationItems = consultationItems;
                PatientAdviceStatus = patientAdviceStatus;
            }

            public ConsultationItemRepositories ConsultationItems { get; }
            public PatientAdviceStatus PatientAdviceStatus { get; }
        }

        /// <summary>
        /// Holds the state that ApplyStateData never replaces: the system context, the send
        /// attempts and the advice items built from them.
        /// </summary>
        private class NonReversibleState
        {
            private readonly ISendAdviceItemGenerator _generator;

            public NonReversibleState(
                ISystemContext systemContext,
                ISendAdviceItemGenerator generator,
                SafeOnNext<SentAdviceStateActionSet> sentAdviceSafeOnNext)
            {
                _generator = generator;
                SystemContext = systemContext;
                AttemptedSendActionsState = new AttemptedSendActionsState(sentAdviceSafeOnNext);
                AdviceItems = PatientAdviceItems.Empty;
            }

            public ISystemContext SystemContext { get; }
            public AttemptedSendActionsState AttemptedSendActionsState { get; }
            public PatientAdviceItems AdviceItems { get; private set; }

            public void UpdateFromDemographicsAndSmsConsent(IPatientDemographics demographics, IConsentRecord consentRecord)
                => SystemContext.UpdateFromDemographicsAndMessagingConsent(demographics, consentRecord);

            /// <summary>
            /// Records the attempt first and then rebuilds AdviceItems from the updated action set,
            /// so the items include this attempt.
            /// </summary>
            public void RegisterAttemptedAction(ActionTypeSuccess typeSuccess, PatientAdviceStatus snapShot, SendAdviceResult result)
            {
                var attemptedActionState = AttemptedSendActionsState;
                attemptedActionState.RegisterSnapshotAndStatus(typeSuccess, snapShot, result);
                AdviceItems = _generator.BuildAdviceItems(SystemContext, attemptedActionState.ActionSet, snapShot);
            }
        }

        private class AttemptedSendActionsState
        {
            private readonly SafeOnNext<SentAdviceStateActionSet> _sendAdviceSafeOnNext;

            public AttemptedSendActionsState(SafeOnNext<SentAdviceStateActionSet> sendAdviceSafeOnNext)
            {
                _sendAdviceSafeOnNext = sendAdviceSafeOnNext;
                AdviceSnapshots = ActionAdviceSnapshots.Empty;
                ActionSet = SentAdviceStateActionSet.Empty;
            }

            public SentAdviceStateActionSet ActionSet { get; private set; }
            public ActionAdviceSnapshots AdviceSnapshots { get; private set; }

            /// <summary>
            /// A snapshot is stored for every attempt, but the send-status subject is pushed only
            /// when the action set actually changes.
            /// </summary>
            public void RegisterSnapshotAndStatus(ActionTypeSuccess typeSuccess, PatientAdviceStatus snapShotValue,
                SendAdviceResult result)
            {
                var action = typeSuccess.AdviceType;

                // A failed attempt stores a failed result carrying the advice type name instead of
                // the status.
                var snapShot =
                    typeSuccess.Success
                        ? WrappedResult.Create(snapShotValue)
                        : WrappedResult.Fail<PatientAdviceStatus>(action.ToString());

                AdviceSnapshots = AdviceSnapshots.WithNext(typeSuccess, snapShot);

                var status = typeSuccess.Success
                    ? SentAdviceStatus.Sent
                    : SentAdviceStatus.ErrorSending;

                var oldSet = ActionSet;
                var updated = oldSet.WithUpdate(action, status, result);

                // WithUpdate returning the same instance means nothing changed, so observers are
                // not notified again.
                if (ReferenceEquals(oldSet, updated))
                    return;

                ActionSet = updated;
                _sendAdviceSafeOnNext(updated);
            }
        }

        // private delegate for safe push to disposable subject
        // ReSharper disable once TypeParameterCanBeVariant
        private delegate void SafeOnNext<in T>(T item);

        /// <summary>
        /// Excludes the fixed video-consult code that UpdatePatientAdviceStatus always writes, so
        /// that item on its own does not make HasChanged true.
        /// </summary>
        private ImmutableArray<ConsultationItem> _GetAllNonDefaultConsultationItems() =>
            _PerformLocked(() => _consultationItems.AllItems
                .WhereNot(_IsDefaultVideoConsultationItem).Select(x => x.Item2).ToImmutableArray());

        /// <summary>
        /// True only for an item in the video-consult group whose coded term has exactly one code
        /// equal to the fixed value. A null coded term gives a null length, which fails the count
        /// check.
        /// </summary>
        private static bool _IsDefaultVideoConsultationItem((RepositoryGroupKey, ConsultationItem) kv)
        {
            if (kv.Item1 != _repoVideoConsultCodes) return false;
            if (kv.Item2.CodedTerm?.Codes.Length != 1) return false;
            return kv.Item2.CodedTerm?.Codes.SingleOrDefault()?.Code == "325921000000107";
        }

        /// <summary>
        /// Returns the patient-advice group plus the group for the most recent attempted action.
        /// When there is no known latest action, the key is null and only the patient-advice group
        /// is returned.
        /// </summary>
        private ImmutableArray<ConsultationItem> _GetAllConsultationItemsForLatestAction() =>
            _PerformLocked(() =>
            {
                var lastAction = _nonReversibleState.AttemptedSendActionsState.AdviceSnapshots.GetLatestType();

                // Find the repo associated with that latest action
                var repoForLatestAction = _GetRepoForAction(lastAction);

                // Found that _always_ want the items for repoPatientAdvice repo
                var keysToGet = ImmutableHashSet.Create(_repoPatientAdvice);
                var setWithRepo = repoForLatestAction != null ?
                    keysToGet.Add(repoForLatestAction) : keysToGet;

                return _consultationItems.GetItemsForKeys(setWithRepo);
            });

        /// <summary>
        /// Maps an advice type to its item group. A null or unlisted type logs a warning and
        /// returns null.
        /// </summary>
        private RepositoryGroupKey _GetRepoForAction(AdviceType? action)
        {
            if (action != null)
                switch (action)
                {
                    case AdviceType.AdviceMessage:
                        return _repoMessageCodes;
                    case AdviceType.FloreyEnrolment:
                        return _repoFloreyCodes;
                    case AdviceType.VideoConsult:
                        return _repoVideoConsultCodes;
                    case AdviceType.BookingLink:
                        return _repoBookingLinkCodes;
                }

            Log.Warning("Unexpected action {Action}.", action);
            return null;
        }

        public ISessionKey SessionKey { get; }

        public ISystemContext SystemContext => _nonReversibleState.SystemContext;

        public IPatientDemographics PatientDemographics => _nonReversibleState.SystemContext.Demographics;

        /// <summary>
        /// When withInitialValue is true, the current status is read through the delegate and
        /// combined with the subject's stream.
        /// </summary>
        public IObservable<PatientAdviceStatus> GetObservablePatientAdviceStatus(bool withInitialValue) =>
            _ObservableWithInitialValue(_patientAdviceStatusSubject, () => PatientAdviceStatus, withInitialValue);

        private SentAdviceStateActionSet _GetSendAdviceStateActionSet() => _nonReversibleState.AttemptedSendActionsState.ActionSet;

        public IObservable<SentAdviceStateActionSet> GetObservableSentAdviceStatus(bool withInitialValue)
            => _ObservableWithInitialValue(_sendAdviceStatusSubject, _GetSendAdviceStateActionSet, withInitialValue);

        /// <summary>
        /// True when any non-default item exists, or when any of the four advice parts differs in
        /// content from the initial snapshot.
        /// </summary>
        public bool HasChanged()
        {
            var pa = PatientAdviceStatus;

            return NonDefaultConsultationItems.Any()
                   || !pa.AdviceMessages.AreSameContent(_snapshotInitialAdviceStatus.AdviceMessages)
                   || !pa.AdviceFlorey.AreSameContent(_snapshotInitialAdviceStatus.AdviceFlorey)
                   || !pa.AdviceVideoConsult.AreSameContent(_snapshotInitialAdviceStatus.AdviceVideoConsult)
                   || !pa.AdviceSelfBookLink.AreSameContent(_snapshotInitialAdviceStatus.AdviceSelfBookLink);
        }

        public ImmutableArray<ConsultationItem> NonDefaultConsultationItems => _GetAllNonDefaultConsultationItems();

        public ImmutableArray<ConsultationItem> ConsultationItemsForLatestAction =>
            _GetAllConsultationItemsForLatestAction();

        public PatientAdviceStatus PatientAdviceStatus => _stateData.PatientAdviceStatus;

        public ActionTypeSuccess GetLatestActionSuccess()
            => _nonReversibleState.AttemptedSendActionsState.AdviceSnapshots.GetLatestActionSuccess();

        public IConsentRecord GetConsentPair()
            => _nonReversibleState.SystemContext.GetConsentPair();

        #region Helpers

        /// <summary>
        /// Shared by both public observable getters; the delegate defers reading the current value
        /// until it is needed.
        /// </summary>
        private static IObservable<T> _ObservableWithInitialValue<T>(DisposeSafe<Subject<T>> safeSubject,
            Func<T> fnGetInitialValue, bool withInitialValue)
        {
            var asObservable = safeSubject.SafeObservable();

            return withInitialValue
                ? asObservable.WithInitialValue(fnGetInitialValue)
                : asObservable;
        }

        /// <summary>
        /// Builds a new state record. A null argument keeps the existing value, so this cannot set
        /// either part to null.
        /// </summary>
        private void _WithStateDataChange(Unit a = null, ConsultationItemRepositories consultationItems = null
            , PatientAdviceStatus patientAdviceStatus = null)
        {
            var b = _stateData;
            _stateData = new ConsultationStateCommandStackData(consultationItems ?? b.ConsultationItems
                , patientAdviceStatus ?? b.PatientAdviceStatus
            );
        }

        private void _PerformTrackedAction(Action<SubjectTracker> fnPerform) =>
            _PerformTrackedAction(t =>
            {
                fnPerform(t);
                return Unit.Instance;
            });

        /// <summary>
        /// Runs the action under the lock, then fires notifications outside it, so observers never
        /// run while the lock is held.
        /// </summary>
        private T _PerformTrackedAction<T>(Func<SubjectTracker, T> fnPerform)
        {
            var tracker = new SubjectTracker();
            var result = _PerformLocked(() => fnPerform(tracker));

            // Fire all required updates
            if (tracker.PatientAdviceChange)
                _patientAdviceStatusSubject.SafeOnNext(PatientAdviceStatus);

            return result;
        }

        /// <summary>
        /// Returns whatever the function returns; everything inside runs while holding _lock.
        /// </summary>
        private T _PerformLocked<T>(Func<T> fnPerform)
        {
            lock (_lock)
            {
                return fnPerform();
            }
        }

        /// <summary>
        /// Order matters here. The subjects must exist before NonReversibleState takes the send
        /// subject's push method, and the initial snapshot must exist before it seeds _stateData.
        /// </summary>
        public ConsultationState(
            ISessionKey sessionKey,
            ISystemContext systemContext,
            ISendAdviceItemGenerator generator,
            Valvirel.Library.Extensions.ISystemCalls systemCalls,
            ISmartDelayService smartDelayService,
            IMedicalCodeProvider codeProvider
            )
        {
            _lock = new object();
            SessionKey = sessionKey;

            _codeProvider = codeProvider;
            _systemCallsTasks = systemCalls;

            // Each subject serialises its own pushes and disposal.
            _patientAdviceStatusSubject = DisposeSafe.CreateSubject<PatientAdviceStatus>();
            _sendAdviceStatusSubject = DisposeSafe.CreateSubject<SentAdviceStateActionSet>();

            // NonReversibleState pushes send-status changes through this delegate.
            _nonReversibleState = new NonReversibleState(systemContext, generator,
                _sendAdviceStatusSubject.SafeOnNext);

            // Build the snapshot initial consultation state, assuming all text defaults
            _snapshotInitialAdviceStatus = PatientAdviceStatus.CreatePatientOnly(systemCalls, systemContext, smartDelayService);

            // Combine with consult wide decisions - like messages, codes selections
            _stateData = new ConsultationStateCommandStackData(ConsultationItemRepositories.Default,
                _snapshotInitialAdviceStatus);
        }

        #endregion Helpers

        /// <summary>
        /// Replaces the advice status, then rebuilds four item groups from it; always returns true.
        /// </summary>
        public bool UpdatePatientAdviceStatus(PatientAdviceStatus adviceStatus) => _PerformTrackedAction(tracker =>
        {
            // Apply value changes
            _WithStateDataChange(patientAdviceStatus: adviceStatus);
            tracker.RaisePatientAdvice();

            // Update repository of consultation items
            _UpdateGeneratedConsultationItemsFromChange(_repoMessageCodes,
                adviceStatus.AdviceMessages?.SelectedMessageTemplate?.Codes
                    .ToImmutableArray(x => _CreateConsultationItem(x, _codeProvider)));

            // A missing Florey template makes the chain null, which clears that group to an empty
            // repository.
            _UpdateGeneratedConsultationItemsFromChange(_repoFloreyCodes,
                adviceStatus.AdviceFlorey?.SelectedTemplate?.Codes
                    .ToImmutableArray(x => _CreateConsultationItem(x, _codeProvider)));

            // This group always receives the same single fixed code, whatever the advice status
            // holds.
            var videoConsultCode = ImmutableArray.Create(_CreateConsultationItem(
                new MedicalCodeIdentity("325921000000107", Scheme.SNOMED), _codeProvider));
            _UpdateGeneratedConsultationItemsFromChange(_repoVideoConsultCodes, videoConsultCode);

            // A null concept id gives an empty array rather than null. Against an already empty
            // group, that empty array keeps the existing repository, so state is not replaced.
            var bookingLinkCode = adviceStatus.AdviceSelfBookLink?.SnomedConceptId is string snomed
                ? ImmutableArray.Create(_CreateConsultationItem(new MedicalCodeIdentity(snomed, Scheme.SNOMED),_codeProvider))
                : ImmutableArray<ConsultationItem>.Empty;

            _UpdateGeneratedConsultationItemsFromChange(_repoBookingLinkCodes, bookingLinkCode);

            return true;
        });

        /// <summary>
        /// Returns the current record itself; because records are replaced rather than edited, it
        /// stays a valid restore point.
        /// </summary>
        public ICommandStackData CaptureStateData() => _stateData;

        /// <summary>
        /// A record of any other type is logged and ignored, leaving state unchanged.
        /// </summary>
        public void ApplyStateData(ICommandStackData data)
        {
            var stateData = data as ConsultationStateCommandStackData;
            if (stateData == null)
            {
                Log.Error("Command Stack Data: Unexpected type");
                return;
            }

            _PerformTrackedAction(track =>
            {
                // Swaps items and advice status together, so a restore is all-or-nothing.
                _stateData = stateData;
                track.RaiseAllChanges();
            });
        }

        /// <summary>
        /// Returns false and changes nothing if either input is null. Otherwise it updates the
        /// system context and pushes the current advice status.
        /// </summary>
        public bool UpdateFromPrincipalSystem(IPatientDemographics demographics, IConsentRecord consentRecord)
        {
            if (demographics == null || consentRecord == null)
                return false;

            _nonReversibleState.UpdateFromDemographicsAndSmsConsent(demographics, consentRecord);
            _PerformTrackedAction(track => track.RaiseAllChanges());
            return true;
        }

        /// <summary>
        /// The current PatientAdviceStatus is taken as the attempt's snapshot. The send-status push
        /// comes from the registration; the tracked action here raises no flag, so
        /// PatientAdviceStatus is not pushed.
        /// </summary>
        public void AddAttemptedAction(ActionTypeSuccessWithResult typeSuccess)
        {
            _nonReversibleState.RegisterAttemptedAction(typeSuccess, PatientAdviceStatus, typeSuccess.Result);
            _PerformTrackedAction(_ =>
            {
                // SMS items rebuilt by the generator replace the patient-advice group.
                _UpdateGeneratedConsultationItemsFromChange(_repoPatientAdvice, _nonReversibleState.AdviceItems.SMSItems);
            });
        }

        public void ConsultationStateFinished()
            => _GetAllSubjectFinishActions().ForEach(x => x.Dispose());

        /// <summary>
        /// Null items clear the group, and items equal to the stored ones leave state untouched.
        /// </summary>
        private void _UpdateGeneratedConsultationItemsFromChange(RepositoryGroupKey groupKey,
            ImmutableArray<ConsultationItem>? newItems) => _PerformConsultationItems(groupKey,
            repo => _CreateNewRepoIfDifferent(repo, newItems));

        // fnPerform has to return a new repo which must be different to what we already have "Succeed" otherwise return the same
        private bool _PerformConsultationItems(RepositoryGroupKey groupKey,
            Func<ConsultationItemRepository, ConsultationItemRepository> fnPerform)
        {
            // A null key, which _GetRepoForAction can return, makes this a no-op that returns
            // false.
            if (groupKey == null)
                return false;

            var before = _stateData.ConsultationItems.GetForType(groupKey);
            var after = fnPerform(before);
            // Getting the same instance back signals no change, so _stateData is not replaced.
            if (ReferenceEquals(after, before))
                return false;

            // We've succeeded in changing consultation items, push the change into state
            _WithStateDataChange(consultationItems: _stateData.ConsultationItems.WithRepository(groupKey, after));

            return true;
        }

        /// <summary>
        /// For example, existing [A, B] with updated [A, B] returns existing. Updated [A] returns a
        /// new repository holding A, and updated null returns Empty.
        /// </summary>
        private static ConsultationItemRepository _CreateNewRepoIfDifferent(ConsultationItemRepository existing,
            ImmutableArray<ConsultationItem>? updated)
        {
            if (updated == null)
                return ConsultationItemRepository.Empty;

            if (!existing.GetAll().SequenceEqual(updated.Value))
                return ConsultationItemRepository.Create(updated.Value);
            else
                return existing;
        }

        /// <summary>
        /// The provider lookup runs through _systemCallsTasks and its result is taken here. A null
        /// code yields a comment item with no coded term.
        /// </summary>
        private ConsultationItem _CreateConsultationItem(MedicalCodeIdentity medicalCode, IMedicalCodeProvider codeProvider)
        {
            var medicalCodeOrNull = _systemCallsTasks.TaskRunTask(() => codeProvider.GetMedicalCode(medicalCode)).GetAwaiterResult();
            var codedTerm = medicalCodeOrNull != null ? CodedTerm.Single(medicalCodeOrNull) : null;
            var consultationItem = ConsultationItemHelper.CreateComment(null, null, codedTerm, null);
            return consultationItem;
        }
    }
}
