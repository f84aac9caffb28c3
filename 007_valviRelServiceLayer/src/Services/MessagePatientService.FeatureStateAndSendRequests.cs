/*
 * Tracks which messaging features can still be used and which still need onboarding notices, and
 * checks patient message requests before sending them. Server usage counts become a feature-keyed
 * map, which either builds a fresh FeatureLimitState or is merged into the current one. The
 * onboarding notice set shrinks as features are used, through the shared
 * _onboardingNotificationState. Each send wrapper gives the generic _PerformSendMessage its own
 * content check. That method checks contact details, then content, and only then calls the send
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.Services;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    public partial class MessagePatientService : ServiceBase, IMessagePatientService, IDisposable
    {
        /// <summary>
        /// Names that Features.FromString cannot resolve give a null feature and are dropped.
        /// ToImmutableDictionary throws on a repeated key, so the feature-keyed DistinctByField
        /// step has to run before it. A null RemainingUses is kept as a null value, not dropped.
        /// </summary>
        private static ImmutableDictionary<FeatureName, int?> _ToMapFeatureRemaining(ImmutableArray<FeatureUsageRemainingCount> counts) =>
            counts
                .Select(x => new {x.RemainingUses, feature = Features.FromString(x.UnlimitedFeatureName)})
                .Where(x => x.feature != null)
                .DistinctByField(x => x.feature)
                .ToImmutableDictionary(x => x.feature.Value, x => x.RemainingUses);

        //Onboarding notifications. Change notifications for features that patient messaging uses
        private class OnboardingState
        {
            /// <summary>
            /// A shared instance with no features left to notify about.
            /// </summary>
            public static OnboardingState Empty { get; } = new(ImmutableHashSet<FeatureName>.Empty);

            private OnboardingState(ImmutableHashSet<FeatureName> notifyFeatures)
            {
                NotifyFeatures = notifyFeatures;
            }

            /// <summary>
            /// Repeated names in the loaded array collapse into one set entry.
            /// </summary>
            public static OnboardingState FromLoaded(ImmutableArray<FeatureName> loaded) =>
                new(loaded.ToImmutableHashSet());

            public ImmutableHashSet<FeatureName> NotifyFeatures { get; }

            /// <summary>
            /// Compares set contents, so order and instance identity do not matter.
            /// </summary>
            public bool AreSame(OnboardingState other) => NotifyFeatures.SetEquals(other.NotifyFeatures);

            /// <summary>
            /// Returns a new state and leaves this one unchanged. Removing a feature that is not in
            /// the set gives an equal set, so AreSame still reports true.
            /// </summary>
            public OnboardingState WithUsedFeature(FeatureName feature) =>
                new OnboardingState(NotifyFeatures.Remove(feature));
        }

        /// <summary>
        /// Replaces the shared onboarding state with a copy that no longer lists this feature.
        /// </summary>
        private void _MarkFeatureUsed(FeatureName feature) =>
            _onboardingNotificationState.UpdateFromExisting(x => x.WithUsedFeature(feature));

        //Patient messaging limits

        private class FeatureLimitState
        {
            /// <summary>
            /// Starts from FeatureLimit.Empty, so both remaining counts come from that default
            /// until a map is applied.
            /// </summary>
            public static FeatureLimitState Empty(bool isDataLive)
            {
                return new(isDataLive, FeatureLimit.Empty);
            }

            
            /// <summary>
            /// A full load always marks the data live. Any feature absent from the map keeps
            /// FeatureLimit.Empty's value, not a value from an older state.
            /// </summary>
            public static FeatureLimitState FromFullyLoaded(ImmutableDictionary<FeatureName, int?> mapRemaining)
            {
                return _WithUpdateFromMap(true, FeatureLimit.Empty, mapRemaining);
            }

            private FeatureLimitState(bool isDataLive, FeatureLimit limit) => (IsDataLive, Limit) = (isDataLive, limit);

            public bool IsDataLive { get; }
            public FeatureLimit Limit { get; }

            /// <summary>
            /// IsDataLive is ignored, so two states that differ only in liveness count as the same.
            /// </summary>
            public bool AreSame(FeatureLimitState other) => Limit.AreSameContent(other.Limit);

            /// <summary>
            /// Merges onto the current limit and keeps the current IsDataLive flag, whatever it is.
            /// </summary>
            public FeatureLimitState FromPartialPush(ImmutableDictionary<FeatureName, int?> mapRemaining)
            {
                return _WithUpdateFromMap(IsDataLive, Limit, mapRemaining);
            }

            private static FeatureLimitState _WithUpdateFromMap(
                bool isDataLive,
                FeatureLimit initial,
                ImmutableDictionary<FeatureName, int?> mapRemaining
            )
            {
                // UnlimitedAttachments feeds the SMS attachment limit and UnlimitedPatientResponses the patient
                // response limit. A feature missing from the map keeps its previous value, so a
                // partial push only overwrites what it names; a present key with a null value does
                // overwrite.
                int? nextSms = mapRemaining.TryGetValue(FeatureName.UnlimitedAttachments, out int? sm)
                    ? sm
                    : initial.SmsAttachmentsRemaining;
                int? nextPatient = mapRemaining.TryGetValue(FeatureName.UnlimitedPatientResponses, out int? pr)
                    ? pr
                    : initial.SmsPatientResponseRemaining;

                // Example: the initial limit is (sms 5, patient 3) and the map is
                // {UnlimitedAttachments: null}. The result is (sms null, patient 3), because only
                // the named key is overwritten.
                return new(isDataLive, new FeatureLimit(nextSms, nextPatient));
            }
        }

        /// <summary>
        /// Built once per type from the global desktop tracker, so every service instance shares
        /// them.
        /// </summary>
        private static readonly AnalyticsSmsTracker _smsTracker =
            AnalyticsTrackerExtensions.Sms(DesktopAnalytics.Tracker);

        private static readonly AnalyticsFloreyTracker _floreyTracker =
            AnalyticsTrackerExtensions.Florey(DesktopAnalytics.Tracker);

        private static readonly AnalyticsVideoConsultTracker _videoConsultTracker =
            AnalyticsTrackerExtensions.VideoConsult(DesktopAnalytics.Tracker);

        /// <summary>
        /// Measures wall-clock time in UTC around the awaited call. If fnPerform throws, the
        /// exception propagates and no duration is returned.
        /// </summary>
        private async Task<(WrappedResult<SendAdviceResult>, TimeSpan)> _WithTiming(
            Func<Task<WrappedResult<SendAdviceResult>>> fnPerform)
        {
            DateTime timeStarted = DateTime.UtcNow;

            WrappedResult<SendAdviceResult> result = await fnPerform();

            return (result, DateTime.UtcNow - timeStarted);
        }

        

        /// <summary>
        /// Content only fails when MessageBody is null, empty or whitespace. Contact details are
        /// still checked by the generic method first.
        /// </summary>
        private Task<WrappedResult<SendAdviceResult>> _PerformSendVideoConsult(
            PatientVideoConsultRequest videoConsultRequest,
            Func<PatientVideoConsultRequest, Task<WrappedHttpResult<SendAdviceResult>>> fnSendMessage
        ) => _PerformSendMessage(videoConsultRequest, fnSendMessage, x =>
            x.MessageBody.IsNullEmptyOrWhiteSpace()
                ? Result.Fail("There is no message to send")
                : Result.Succeed());

        private Task<WrappedResult<SendAdviceResult>> _PerformSendSolicitedAppointmentBookingLink(
            PatientSelfBookRequest patientSelfBookRequest,
            Func<PatientSelfBookRequest, Task<WrappedHttpResult<SendAdviceResult>>> fnSendMessage
        ) => _PerformSendMessage(patientSelfBookRequest, fnSendMessage, x =>
            x.MessageBody.IsNullEmptyOrWhiteSpace()
                ? Result.Fail("There is no message to send")
                : Result.Succeed());

        private Task<WrappedResult<SendAdviceResult>> _PerformSendMessage(
            PatientMessageRequest messageRequest,
            Func<PatientMessageRequest, Task<WrappedHttpResult<SendAdviceResult>>> fnSendMessage
        ) => _PerformSendMessage(messageRequest, fnSendMessage, ppr =>
        {
            // Null when Messages is null. A message only counts as empty when both its body and
            // its signoff are blank.
            bool? hasEmptyMessages = ppr.Messages?.Any(x =>
                x.MessageBody.IsNullEmptyOrWhiteSpace() && x.MessageSignoff.IsNullEmptyOrWhiteSpace());

            // Passes only when Any returned false. A null Messages list gives null and fails,
            // while an empty list passes.
            return hasEmptyMessages != false
                ? Result.Fail("Pathway contains an empty message")
                : Result.Succeed();
        });

        /// <summary>
        /// Checks run in a fixed order: contact presence, mobile format, email format, the caller's
        /// content check, then the send. The first failure returns without calling fnSend.
        /// </summary>
        private async Task<WrappedResult<SendAdviceResult>> _PerformSendMessage<T>(
            T request,
            Func<T, Task<WrappedHttpResult<SendAdviceResult>>> fnSend,
            Func<T, Result> fnValidation
        ) where T : PatientDetailsRequest
        {
            string mobile = request.MobileNumber;
            string email = request.EmailAddress;

            // Either contact may be null, but not both. Example: mobile null and a valid email
            // continues, and only the email is format-checked.
            if (email == null && mobile == null)
            {
                return WrappedResult.Fail<SendAdviceResult>("No mobile number or email address provided");
            }

            if (mobile != null && mobile.IsValidUkMobileNumber() == false)
            {
                return WrappedResult.Fail<SendAdviceResult>("The mobile number isn't a valid UK mobile");
            }

            if (email != null && EmailHelper.IsValidEmailAddress(email) == false)
            {
                return WrappedResult.Fail<SendAdviceResult>("The email address isn't valid");
            }

            Result validation = fnValidation(request);
            if (validation.Success == false)
            {
                // Passes the validation's HelperText through along with its error.
                return WrappedResult.Fail<SendAdviceResult>(validation.Error, validation.HelperText);
            }

            WrappedHttpResult<SendAdviceResult> res = await fnSend(request);

            // A failed send is logged but still returned to the caller unchanged.
            if (res.Success == false)
            {
                Log.Error("Error sending Advice message: {error}", res.Error);
            }

            return res;
        }

        /// <summary>
        /// Forwards the self-book request straight to the API client, with no local checks.
        /// </summary>
        private Task<WrappedHttpResult<SendAdviceResult>> HandleNhsSelfBookResult(PatientSelfBookRequest x)
        {
            return _apiClient.SendPatientSelfBookWithResponse(x);
        }

        //Search Results for Nhs Choices search results.
        private class NhsChoicesSearchData
        {
            /// <summary>
            /// Pairs a patient information link with the search-term matches found for it.
            /// </summary>
            public NhsChoicesSearchData(
                PatientInformationLink entity,
                ImmutableArray<(int, string)> searchTerms
            )
            {
                Entity = entity;
                SearchTerms = searchTerms;
            }


            public PatientInformationLink Entity
            {
                get;
            }

            /// For Nhs Choices results only
            public ImmutableArray<(int position, string highlightedMatch)> SearchTerms { get; }
        }
    }
}
