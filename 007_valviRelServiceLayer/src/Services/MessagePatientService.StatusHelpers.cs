/*
 * Helpers for the patient-messaging service. They keep a shared feature-limit state current, track
 * whether the patient can be enrolled in the selected Florey template, and map between workflow
 * and advice types. They also build the button statuses, validity messages and delay texts that
 * feed the combined MessagePatientState. The feature-limit state is written from two places:
 * pushed counts merge into it, and pulled loads replace it. Most members are static and pure. The
 * instance ones read the scheduler, identity, enrolment services and consultation-state helpers
 * that the rest of the partial class holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.Desktop.Shared.MessageValidation;
using valviRel.Domain;
using valviRel.ExternalServices.GenerateWebUrl;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.Commands;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.Extensions;
using valviRel.Shared.MedicalRecord;
using SessionKey = valviRel.Domain.SessionKey;
using PatientAdviceMessageDelivery = valviRel.Domain.PatientAdviceMessageDelivery;
using MultiMessageTemplate = valviRel.Domain.MultiMessageTemplate;
using CommunicationConsent = valviRel.ServiceLayer.Entities.CommunicationConsent;

namespace valviRel.ServiceLayer.Services
{
    public partial class MessagePatientService : ServiceBase, IMessagePatientService
    {
        /// <summary>
        /// Sets up two subscriptions that both write _featureLimitsState and returns one disposable
        /// covering both, so disposing it stops pushes and pulls together. Pushed counts for the
        /// current organisation are merged into the existing state. A full load is pulled when the
        /// organisation, the limited-feature settings or a trigger changes.
        /// </summary>
        private IDisposable _GetObservableFeatureLimitRemaining(IReadAppSettings appSettings, IOrganisationClient organisationClient)
        {
            // Pushes for other organisations, or pushes without counts, are dropped before
            // mapping. The rest are handled on the thread pool rather than the hub's thread.
            var obsPush = organisationClient.GetObservableFeatureUsageRemaining()
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Where(x =>
                    x.OrganisationId == _identityProvider.GetOrganisation().ValviRelId &&
                    x.Counts != null)
                .Select(x =>
                    _ToMapFeatureRemaining(x.Counts.Value))
                .Subscribe(map =>
                {
                    // A push may carry only some counts, so it is merged onto the existing state
                    // rather than replacing it. Counts the push lacks keep their last values.
                    _featureLimitsState.UpdateFromExisting(exist => exist.FromPartialPush(map));
                });

            //Workout state of the world when:
            //Anyone of these three things change, ensure the status is defined correctly
            //  AppSettings change? they aren't known to the MessagePatientService but the ApplicationController
            //  IdentityProvider.OrganisationId changes eg logon state change
            //  SubjectGetNotifyFeatureLimit? - can force a notifying check

            var obsOrgId = _identityProvider.GetObservableOrganisationId();

            // The result is true when either unlimited feature is off. For example, attachments
            // unlimited but responses not gives (true, false), which maps to true.
            // DistinctUntilChangedStruct drops settings changes that leave both flags as they
            // were, so unrelated settings changes cause no reload.
            var obsAnyLimited = appSettings.GetObservableChanges()
                .Select(x => (MopMax: appSettings.IsFeatureEnabled(FeatureName.UnlimitedAttachments),
                    MopLimit: appSettings.IsFeatureEnabled(FeatureName.UnlimitedPatientResponses)))
                .DistinctUntilChangedStruct()
                .Select(feats => !feats.MopMax || !feats.MopLimit);

            // The subject is split in two: its first value triggers a load at once, and every
            // later value goes into the heartbeat stream below.
            var obsPokeLoadStreamSubj = _subjectGetNotifyFeatureLimits.SafeObservable().Take(1);
            var obsPokableLoadingStream = _subjectGetNotifyFeatureLimits.SafeObservable().Skip(1);

            var obsHeartbeatPull = organisationClient
                .TickOnHeartbeatIfHubNotRemainedOpen(obsPokableLoadingStream);

            // Either the first poke or a heartbeat tick counts as a trigger. The trigger's value
            // itself is ignored in the combination below.
            var obsTrigger = obsPokeLoadStreamSubj.Merge(obsHeartbeatPull);

            // CombineLatest emits only after the organisation id, the limited flag and the trigger
            // have each produced a value. Until the subject is poked once, nothing is pulled.
            // After that, a change in any of the three starts a new pull.
            var obsPull = obsOrgId.CombineLatest(obsAnyLimited, obsTrigger, (orgId, anyLimited, _) => (OrgId: orgId, AnyLimited: anyLimited))
                .SelectAsync(async pair =>
                {
                    // The server is asked only when some feature is limited. Otherwise an empty
                    // state marked live is stored without a network call.
                    if (pair.AnyLimited)
                    {
                        var result = await _LoadFeatureLimitsFromServer(pair.OrgId);
                        return result;
                    }
                    else
                    {
                        return FeatureLimitState.Empty(isDataLive: true);
                    }
                }, _schedulerProvider.ThreadPool)
                .Subscribe(x =>
                {
                    // Unlike the push path, a pulled result replaces the whole state.
                    _featureLimitsState.Update(x);
                });

            return obsPush.Combine(obsPull);
        }

        /// <summary>
        /// Emits whether a Florey template is selected, paired with the enrolment check for it. It
        /// starts as (false, Unknown) so subscribers get a value before any state arrives.
        /// </summary>
        private IObservable<(bool HasSelection, FloreyCanEnrolResult)> _GetObservableCanEnrolPatientInFlorey(SessionKey sessionKey, IReadConsultationState state)
        {
            // This one value is reused both as the initial emission and as the result whenever the
            // selection is cleared.
            var noneSelected = (false, new FloreyCanEnrolResult(CanEnrolResult.Unknown));
            // Templates are compared by id, so re-emitting the same template does not rerun the
            // check. The final filter compares the selection flag, CanEnrol, schedules and
            // duration, with null schedules treated as empty and a null duration as zero. A
            // repeated result therefore produces no new emission.
            return state.GetObservablePatientAdviceStatus(true)
                .Select(x => x.AdviceFlorey?.SelectedTemplate)
                .DistinctUntilChangedSafe(x => x?.Id)
                .Select(template =>
                {
                    // With no template selected there is nothing to check, so the shared "none
                    // selected" value is returned without calling the enrolment service.
                    if (template == null)
                    {
                        return Observable.Return(noneSelected);
                    }

                    // Unknown is shown while the check runs; Switch drops an earlier check once a
                    // newer template is selected, so only the latest template's result is shown.
                    return Observable.FromAsync(() => _floreyEnrolmentService.CanPatientBeEnrolledForCondition(sessionKey, template), _schedulerProvider.ThreadPool)
                            .Select(x => (true, x))
                            .StartWith((true, new FloreyCanEnrolResult(CanEnrolResult.Unknown)));
                })
                .Switch()
                .StartWith(noneSelected)
                .DistinctUntilChangedStruct(x => (x.Item1, x.Item2.CanEnrol, x.Item2.EnrolmentSchedules ?? ImmutableArray<EnrolmentSchedule>.Empty, x.Item2.EnrolmentDuration ?? TimeSpan.Zero));
        }

        /// <summary>
        /// The service's workflow names stand for the domain's advice types one to one; Unknown has
        /// no advice type and maps to None.
        /// </summary>
        private static AdviceType _MapActiveWorkflow(ActiveWorkflow workflow) => workflow switch
        {
            ActiveWorkflow.SMS => AdviceType.AdviceMessage,
            ActiveWorkflow.Florey => AdviceType.FloreyEnrolment,
            ActiveWorkflow.VideoConsult => AdviceType.VideoConsult,
            ActiveWorkflow.SelfBook => AdviceType.BookingLink,
            _ => AdviceType.None
        };

        /// <summary>
        /// Reverse of the mapping above for the four paired values. Any other advice type,
        /// including None, becomes ActiveWorkflow.None, so the four pairs round-trip unchanged.
        /// </summary>
        private static ActiveWorkflow _MapActiveWorkflow(AdviceType adviceType) => adviceType switch
        {
            AdviceType.AdviceMessage => ActiveWorkflow.SMS,
            AdviceType.FloreyEnrolment => ActiveWorkflow.Florey,
            AdviceType.VideoConsult => ActiveWorkflow.VideoConsult,
            AdviceType.BookingLink => ActiveWorkflow.SelfBook,
            _ => ActiveWorkflow.None
        };

        /// <summary>
        /// Returns null when the address for the chosen delivery mode is valid, so null means "no
        /// warning". Delivery modes other than Sms and Email throw.
        /// </summary>
        private static AdviceButtonStatus _GetInvalidEmailOrMobileWarning(string smsNumber, string emailAddress, PatientAdviceMessageDelivery messageDelivery)
        {
            switch (messageDelivery)
            {
                case PatientAdviceMessageDelivery.Sms:
                    return smsNumber.IsValidUkMobileNumber()
                        ? null
                        : _InvalidMobileNumberWarning();
                case PatientAdviceMessageDelivery.Email:
                    // The null check comes first, so a missing email address gives the
                    // invalid-address warning instead of being passed to the validator.
                    return emailAddress != null && EmailHelper.IsValidEmailAddress(emailAddress)
                        ? null
                        : _InvalidEmailAddressWarning();
                default:
                    throw new ArgumentOutOfRangeException(nameof(messageDelivery), messageDelivery, null);
            }
        }

        /// <summary>
        /// Returns true when any message is flagged by AbuseWordChecker. Each message is checked
        /// against a list of names made of the user's full name, the given patient name and the
        /// parts of the patient's usual name. Null or empty message lists return false.
        /// </summary>
        private static bool _DoMessagesContainProfaneLanguage(
            UserIdentity user,
            IPatientDemographics patientDemographics,
            string patientName,
            IEnumerable<string> messages)
        {
            if (messages == null)
            {
                return false;
            }

            var usualName = patientDemographics?.PatientName?.Usual;

            // Each name part is an array that may be null; a null part counts as empty before the
            // parts are flattened. For example, a null prefix, given names Ann and Marie, and
            // family name Lee give Ann, Marie, Lee.
            var combinedName = new[] {usualName?.Prefix, usualName?.Given, usualName?.Family}.SelectMany(x => x ?? ImmutableArray<string>.Empty);

            // Null, empty and whitespace names are removed, so only real names reach the checker.
            var allFilterNames = new[] {user?.FullName, patientName}.Concat(combinedName).WhereNot(x =>
                    x.IsNullEmptyOrWhiteSpace())
                .ToImmutableArray();

            return messages.Any(m => AbuseWordChecker.DoesMessageContainAbuse(m, allFilterNames) != null);
        }

        /// <summary>
        /// A section's button follows the last send of its advice type; a section never sent shows
        /// as not sent.
        /// </summary>
        private static AdviceButtonStatus _MapStateButton(AdviceType type, SentAdviceStateActionSet actionSet, string itemToSend) =>
            _GetMessageButtonStatus(actionSet?.TryGetLastStatus(type) ?? SentAdviceStatus.NeverSent, itemToSend);

        /// <summary>
        /// Maps a send status to the button. Unsent buttons have no text and stay enabled. A sent
        /// button shows "&lt;item&gt; sent" with an initial capital and is disabled. A failed send
        /// shows an error and stays enabled so the user can retry. Any other status throws.
        /// </summary>
        private static AdviceButtonStatus _GetMessageButtonStatus(SentAdviceStatus status, string itemToSend)
        {
            switch (status)
            {
                case SentAdviceStatus.None:
                case SentAdviceStatus.NeverSent:
                    return _CreateAdviceButtonStatusVisible("", AdviceButtonStatusTextType.None, true);
                case SentAdviceStatus.Sent:
                    return _CreateAdviceButtonStatusVisible(itemToSend.ToLowerWithInitialCapital() + " sent", AdviceButtonStatusTextType.OK, false);
                case SentAdviceStatus.ErrorSending:
                    return _CreateAdviceButtonStatusVisible("Failed to send " + itemToSend.ToLower() + " - click button to retry", AdviceButtonStatusTextType.Error, true);
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        /// <summary>
        /// Builds the Florey validity list. It holds exactly one entry for the enrolment result,
        /// followed by one warning for each existing schedule that _GetSchedulingWarnings returns
        /// with both a start and an end date. An unlisted CanEnrol value throws.
        /// </summary>
        private static ImmutableArray<MessageValidity> _GetFloreyEnrolmentValidation(FloreyCanEnrolResult canEnrol, PatientAdviceFlorey florey)
        {
            var result = ImmutableArray.CreateBuilder<MessageValidity>();

            switch (canEnrol.CanEnrol)
            {
                case CanEnrolResult.PatientCannotBeEnrolled:
                    result.Add(new MessageValidity(MessageValidityType.InvalidFloreyTemplate, "This patient is already enrolled in this Florey questionnaire"));
                    break;
                case CanEnrolResult.NoTemplateSelected:
                    result.Add(new MessageValidity(MessageValidityType.FloreyWarning, "Please select a Florey questionnaire"));
                    break;
                case CanEnrolResult.FeatureDisabled:
                case CanEnrolResult.ConditionNotEnabled:
                    result.Add(new MessageValidity(MessageValidityType.InvalidFloreyTemplate, "Unfortunately you are not able to use this Template"));
                    break;
                //Any code paths that may have erred (can't reach network  etc) should just send anyway
                case CanEnrolResult.Unknown:
                case CanEnrolResult.CanEnrol:
                    result.Add(new MessageValidity(MessageValidityType.Valid, ""));
                    break;
                case CanEnrolResult.PatientCannotBeEnrolledMustBeInternalUser:
                    result.Add(new MessageValidity(MessageValidityType.InvalidFloreyTemplate, "Only internal users can use this template"));
                    break;
                case CanEnrolResult.PatientCannotBeEnrolledMustBeTestPatient:
                    result.Add(new MessageValidity(MessageValidityType.InvalidFloreyTemplate, "This Florey questionnaire can only be sent to test patients"));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(canEnrol), canEnrol, null);
            }

            if (canEnrol.EnrolmentSchedules.HasValue)
            {
                // When the check gives no enrolment duration, seven days is used for working out
                // scheduling warnings. Schedules missing either date are skipped because the
                // message needs both.
                var schedulingWarnings = _GetSchedulingWarnings(florey, canEnrol.EnrolmentSchedules.Value, canEnrol.EnrolmentDuration ?? TimeSpan.FromDays(7))
                    .Where(os => os.StartDate.HasValue && os.EndDate.HasValue)
                    .Select(overlappingSchedule =>
                    {
                        var startDate = overlappingSchedule.StartDate!.Value.LocalDateTime.GetDateTimeAsNhsStringNoHyphens();
                        var endDate = overlappingSchedule.EndDate!.Value.LocalDateTime.GetDateTimeAsNhsStringNoHyphens();
                        // A start at or before the current time reads as already sent; a later
                        // start reads as scheduled. For example, a start yesterday and an end in
                        // six days gives the "already sent" wording, with both dates in local
                        // time.
                        var warningMessage = overlappingSchedule.StartDate.Value <= DateTimeOffset.Now ? $"This Florey Questionnaire was already sent to this patient on {startDate}. They have until {endDate} to respond." : $"This Florey Questionnaire is already scheduled to be sent to this patient on {startDate}. They will have until {endDate} to respond.";
                        return new MessageValidity(MessageValidityType.FloreyWarning, warningMessage);
                    });

                result.AddRange(schedulingWarnings);
            }

            return result.ToImmutableOptimized();
        }

        private static AdviceButtonStatus _InvalidMobileNumberWarning()
        {
            return _CreateAdviceButtonStatusVisible("Please enter a valid UK mobile number", AdviceButtonStatusTextType.Error, false);
        }

        private static AdviceButtonStatus _InvalidEmailAddressWarning()
        {
            return _CreateAdviceButtonStatusVisible("Please enter a valid email address", AdviceButtonStatusTextType.Error, false);
        }

        /// <summary>
        /// All button statuses built in these helpers are visible ones; only the text, its type and
        /// the enabled flag vary.
        /// </summary>
        private static AdviceButtonStatus _CreateAdviceButtonStatusVisible(string statusText, AdviceButtonStatusTextType statusTextType, bool isEnabled)
        {
            return AdviceButtonStatus.CreateVisible(statusText, statusTextType, isEnabled);
        }

        /// <summary>
        /// Only the calling name, SMS number and email address come from the details. Everything
        /// else in the consultation's current advice status is carried over by the clone.
        /// </summary>
        private PatientAdviceStatus _MapDomainStatus(IReadConsultationState consultationState, PatientAdviceDetails adviceDetails)
        {
            var existing = consultationState.PatientAdviceStatus;

            return existing.CloneWithPatientChanges(adviceDetails.CallingName, adviceDetails.SMSNumber, adviceDetails.EmailAddress);
        }

        /// <summary>
        /// Lazily yields the name of each contact property that differs, as an ordinal string
        /// comparison, in a fixed order: name, SMS number, email. It yields nothing when all three
        /// match. The sequence is evaluated only when the caller enumerates it.
        /// </summary>
        private static IEnumerable<string> _GetAdviceStatusChangesKeys(PatientAdviceStatus existingStatus, PatientAdviceStatus newStatus)
        {
            if (existingStatus.PatientName != newStatus.PatientName)
            {
                yield return nameof(PatientAdviceStatus.PatientName);
            }

            if (existingStatus.SMSNumber != newStatus.SMSNumber)
            {
                yield return nameof(PatientAdviceStatus.SMSNumber);
            }

            if (existingStatus.EmailAddress != newStatus.EmailAddress)
            {
                yield return nameof(PatientAdviceStatus.EmailAddress);
            }
        }

        private bool _PerformActionOnState<T>(SessionKey sessionKey, ConsultationStateCommandType actionType, Func<IConsultationState, bool> fnCommand, bool tryMergeCommands, T identity) where T : IEquatable<T>
        {
            return _PerformOnConsultationState(sessionKey, actionType, fnCommand, tryMergeCommands, identity);
        }

        /// <summary>
        /// The custom template always comes first, followed by the web pathway templates in their
        /// given order; an empty pathway array leaves just the custom template.
        /// </summary>
        private static IEnumerable<MultiMessageTemplate> _GetAllMultiMessageTemplates(ImmutableArray<MultiMessageTemplate> pathwayTemplatesFromWeb)
        {
            return new[] {MultiMessageTemplate.CustomTemplate}.Concat(pathwayTemplatesFromWeb);
        }

        /// <summary>
        /// Checkbox wording, for example "Delay this message until 9.30am tomorrow" for a send at
        /// 09:30 the next day.
        /// </summary>
        private static string _GetDelayMessageCheckboxText(DateTimeOffset now, DateTimeOffset delayedSend)
        {
            var dateText = _GetTimeText(delayedSend);
            var relativeDayText = _GetRelativeDayText(now, delayedSend);
            return $"Delay this message until {dateText} {relativeDayText}";
        }

        /// <summary>
        /// Summary wording from the same parts in the other order, for example "tomorrow at
        /// 9.30am". The DateTime arguments are converted implicitly to DateTimeOffset for the
        /// shared helpers.
        /// </summary>
        private static string _GetDelayMessageText(DateTime now, DateTime delayedSend)
        {
            var dateText = _GetTimeText(delayedSend);
            var relativeDayText = _GetRelativeDayText(now, delayedSend);
            return $"{relativeDayText} at {dateText}";
        }

        private static string _GetTimeText(DateTimeOffset delayedSend)
        {
            // On the hour the minutes are dropped: 14:00 gives "2pm" and 14:05 gives "2.05pm". The
            // AM/PM designator comes from the current culture and is lower-cased.
            return (delayedSend.Minute == 0 ? $"{delayedSend:htt}" : $"{delayedSend:h.mmtt}").ToLower();
        }

        /// <summary>
        /// Day wording is tested in order. The same calendar date gives "today" and the next date
        /// gives "tomorrow". A send less than seven days of elapsed time away gives the weekday
        /// name, for example "Thursday". Anything later falls back to the culture's short date.
        /// </summary>
        private static string _GetRelativeDayText(DateTimeOffset now, DateTimeOffset delayedSend)
        {
            if (now.Date == delayedSend.Date)
            {
                return "today";
            }

            if (now.Date.AddDays(1) == delayedSend.Date)
            {
                return "tomorrow";
            }

            if ((delayedSend - now).TotalDays < 7)
            {
                return $"{delayedSend:dddd}";
            }

            return $"{delayedSend:d}";
        }

        /// <summary>
        /// Builds the service-facing state from the domain advice status. Each section mapper gets
        /// the same closure over actionSet, so every section's button follows the last send of its
        /// own advice type. The delivery mode, workflow and delay results are worked out once and
        /// shared by the sections that need them.
        /// </summary>
        private MessagePatientState _MapPatientAdviceDetails(
            ISystemContext systemContext,
            CommunicationConsent consent,
            PatientAdviceStatus adviceStatus,
            SentAdviceStateActionSet actionSet,
            (bool HasSelection, FloreyCanEnrolResult CanEnrol) floreyConditionData,
            ImmutableArray<string> messageCodeDescriptions,
            ImmutableArray<string> floreyCodeDescriptions)
        {
            //Map domain state into a service entity. We should be careful that only values from this domain may be applied, other changes are warned to not do so 
            var messageDelivery = adviceStatus.MessageDelivery;
            // The domain delivery enum is converted to the entity enum through CastEnumDirect; the
            // domain value is still passed to the section mappers below.
            var domainMessageDelivery = messageDelivery.CastEnumDirect<Entities.PatientAdviceMessageDelivery>();
            var workFlow = _MapActiveWorkflow(adviceStatus.ActiveWorkflow);
            var delayState = _MapDelayState(adviceStatus);
            var oohResult = _MapDelayResult(adviceStatus);

            // The Florey schedule is mapped once here so the Florey section receives it already
            // converted.
            var selectedSchedule = _MapSelectedSchedule(adviceStatus.AdviceFlorey.SelectedSchedule);

            var demographics = systemContext.Demographics;
            var adviceState = _MapPathwayState((type, itemToSend) =>
                    _MapStateButton(type, actionSet, itemToSend),
                systemContext.Organisation,
                demographics,
                messageDelivery,
                adviceStatus.AdviceMessages,
                consent,
                messageCodeDescriptions,
                oohResult);

            var floreyState = _MapFloreyState((type, itemToSend) =>
                    _MapStateButton(type, actionSet, itemToSend),
                systemContext.Organisation,
                demographics,
                messageDelivery,
                adviceStatus.AdviceFlorey,
                delayState,
                consent,
                floreyCodeDescriptions,
                floreyConditionData.CanEnrol,
                selectedSchedule);

            var videoConsultState = _MapVideoConsultState(systemContext, adviceStatus, (type, itemToSend) =>
                    _MapStateButton(type, actionSet, itemToSend),
                adviceStatus.AdviceVideoConsult,
                messageDelivery,
                consent);

            var bookingState = _MapBookingLinkState(systemContext, adviceStatus, (type, itemToSend) =>
                    _MapStateButton(type, actionSet, itemToSend),
                adviceStatus.AdviceSelfBookLink,
                messageDelivery,
                consent,
                systemContext.Organisation,
                demographics);

            // Contact details, initial contact values, the send-in-progress flag and the
            // save-to-record flag are copied straight from the advice status; only the section
            // states and the workflow are mapped values.
            var state = new MessagePatientState(
                adviceStatus.PatientName,
                adviceStatus.SMSNumber,
                adviceStatus.EmailAddress,
                domainMessageDelivery,
                consent,
                adviceState,
                floreyState,
                videoConsultState,
                bookingState,
                workFlow,
                adviceStatus.InitialSMSNumber,
                adviceStatus.InitialEmailAddress,
                adviceStatus.IsSendInProgress,
                adviceStatus.SaveToRecordOnSend);

            return state;
        }
    }
}
