/*
 * Checks whether a patient can be enrolled in a condition's scheduled text-message programme, and
 * submits that enrolment, through the API client. Both public methods first run the same
 * pre-check: the Florey feature flag, a template with a condition, and the condition's
 * availability. They then go through _PerformSafe, which loads the consultation state for the
 * session key and passes it, with the template's condition, to a delegate that builds and sends
 * the request. Failures come back as WrappedResult failures or as CanEnrolResult values.
 */
using System;
using System.Threading.Tasks;
using valviRel.Domain;
using Valvirel.Library.Extensions;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using SessionKey = valviRel.Domain.SessionKey;
using FloreyMessageTemplate = valviRel.Domain.FloreyMessageTemplate;

namespace valviRel.ServiceLayer.Services
{
    public class FloreyEnrolmentService : IFloreyEnrolmentService
    {
        private readonly IApiClient _apiClient;
        private readonly IWorkflowStateHelper _workflowStateHelper;
        private readonly IReadAppSettings _appSettings;
        private readonly IIdentityProvider _identityProvider;

        public FloreyEnrolmentService(IApiClient apiClient, IWorkflowStateHelper workflowStateHelper,
            IReadAppSettings appSettings, IIdentityProvider identityProvider, ISystemCalls systemCalls)
        {
            _apiClient = apiClient;
            _workflowStateHelper = workflowStateHelper;
            _appSettings = appSettings;
            _identityProvider = identityProvider;
        }

        /// <summary>
        /// The pre-check runs here before _PerformSafe so the caller gets its specific reason, such
        /// as FeatureDisabled. _PerformSafe would repeat the check but turn a failure into plain
        /// text, which the branch below collapses into PatientCannotBeEnrolled.
        /// </summary>
        public async Task<FloreyCanEnrolResult> CanPatientBeEnrolledForCondition(SessionKey sessionKey, FloreyMessageTemplate floreyMessageTemplate)
        {
            var preCheckFail = _PerformPreCheckFail(floreyMessageTemplate);
            if (preCheckFail != null)
            {
                return new FloreyCanEnrolResult(preCheckFail.Value);
            }

            var result = await _PerformSafe<FloreyEnrolmentCanBeEnrolledResponse>(sessionKey, floreyMessageTemplate,
                _CanPatientBeEnrolledForCondition);

            // Any failed wrapper, whether from a missing consultation state or a failed API call,
            // is reported as PatientCannotBeEnrolled.
            if (!result.Success)
            {
                return new FloreyCanEnrolResult(CanEnrolResult.PatientCannotBeEnrolled);
            }

            var canBeEnrolledResponse = result.Result;
            // A successful wrapper with no payload gives Unknown rather than a guess.
            if (canBeEnrolledResponse == null)
            {
                return new FloreyCanEnrolResult(CanEnrolResult.Unknown);
            }

            return new FloreyCanEnrolResult(
                _MapCanEnrolResultFromEnrolmentResultReason(canBeEnrolledResponse.EnrolmentResultReason),
                canBeEnrolledResponse.EnrolmentSchedules,
                canBeEnrolledResponse.EnrolmentDuration);
        }

        /// <summary>
        /// Maps the server's reason onto the caller-facing result. FailAlreadyEnrolled maps to the
        /// generic PatientCannotBeEnrolled. A null reason, or any value not listed in the switch,
        /// falls through to Unknown.
        /// </summary>
        private static CanEnrolResult _MapCanEnrolResultFromEnrolmentResultReason(EnrolmentResultReason? reason)
        {
            if (reason.HasValue)
            {
                switch (reason.Value)
                {
                    case EnrolmentResultReason.Success:
                        return CanEnrolResult.CanEnrol;
                    case EnrolmentResultReason.FailedMustBeTestPatient:
                        return CanEnrolResult.PatientCannotBeEnrolledMustBeTestPatient;
                    case EnrolmentResultReason.FailedMustBeInternalUser:
                        return CanEnrolResult.PatientCannotBeEnrolledMustBeInternalUser;
                    case EnrolmentResultReason.FailAlreadyEnrolled:
                        return CanEnrolResult.PatientCannotBeEnrolled;
                }
            }

            return CanEnrolResult.Unknown;
        }

        /// <summary>
        /// Returns the task without awaiting it. The ticket identity and assignee are captured in
        /// the lambda because _PerformSafe's delegate only receives the state and the condition.
        /// </summary>
        public Task<WrappedResult<SendAdviceResult>> EnrolFromTemplate(SessionKey sessionKey, TicketIdentity ticketIdentity, FloreyMessageTemplate floreyMessageTemplate, Valvirel.Ticket.PublicDto.PatientThreadAssignee floreyAssignee)
        {
            return _PerformSafe<SendAdviceResult>(sessionKey, floreyMessageTemplate, (state, condition) =>
            {
                return _Enrol(state, condition, ticketIdentity, floreyAssignee);
            });
        }

        /// <summary>
        /// Runs the steps in a fixed order: pre-check, then consultation state, then the delegate.
        /// If the pre-check fails, the failure text is the CanEnrolResult's description.
        /// </summary>
        private async Task<WrappedResult<T>> _PerformSafe<T>(SessionKey sessionKey,
            FloreyMessageTemplate floreyMessageTemplate,
            Func<IReadConsultationState, ICondition, Task<WrappedResult<T>>> fnCreateRequest) where T : class
        {
            var preCheckFail = _PerformPreCheckFail(floreyMessageTemplate);
            if (preCheckFail != null)
            {
                return WrappedResult.Fail<T>(preCheckFail.Value.GetDescription());
            }

            var state = _workflowStateHelper.GetConsultationState(sessionKey);

            // With no consultation state for the session there is nothing to build a request from,
            // so the caller gets a generic failure.
            if (state == null)
            {
                return WrappedResult.Fail<T>("Unexpected error - please close and re-open the window.");
            }

            // The await applies before ??, so only a null WrappedResult from the completed
            // delegate is replaced by the generic failure.
            return await fnCreateRequest(state, floreyMessageTemplate.Condition)
                   ?? WrappedResult.Fail<T>("Unexpected error - please close and re-open the window.");
        }

        /// <summary>
        /// Returns null when every check passes. The feature flag is checked first, so
        /// FeatureDisabled wins even when no template is selected. A null template and a template
        /// with a null condition both give NoTemplateSelected.
        /// </summary>
        private CanEnrolResult? _PerformPreCheckFail(FloreyMessageTemplate floreyMessageTemplate)
        {
            if (!_appSettings.IsFeatureEnabled(FeatureName.Florey))
            {
                return CanEnrolResult.FeatureDisabled;
            }

            if (floreyMessageTemplate?.Condition == null)
            {
                return CanEnrolResult.NoTemplateSelected;
            }

            if (!floreyMessageTemplate.FloreyAvailability.IsAvailable())
            {
                return CanEnrolResult.ConditionNotEnabled;
            }

            return null;
        }

        /// <summary>
        /// The message body, sign-off and send schedule all come from the consultation's current
        /// advice status, so enrolment sends whatever text and timing were set there.
        /// </summary>
        private async Task<WrappedResult<SendAdviceResult>> _Enrol(IReadConsultationState state, ICondition condition, TicketIdentity ticketIdentity, Valvirel.Ticket.PublicDto.PatientThreadAssignee floreyAssignee)
        {
            var patientAdviceStatus = state.PatientAdviceStatus;
            var organisation = state.SystemContext.Organisation;
            var messageBody = patientAdviceStatus.AdviceFlorey.MessageBody;
            var messageSignoff = patientAdviceStatus.AdviceFlorey.MessageSignoff;
            var sendSchedule = FloreySendSchedule.Create(patientAdviceStatus);

            var enrolmentRequest = _CreateEnrolmentRequest(condition, state.PatientDemographics, patientAdviceStatus, organisation, messageBody, messageSignoff, sendSchedule, ticketIdentity, floreyAssignee);

            return await ApiClientResponseHandler.EnrolPatientInFloreyWithResponse(_apiClient, enrolmentRequest);
        }

        private async Task<WrappedResult<FloreyEnrolmentCanBeEnrolledResponse>> _CanPatientBeEnrolledForCondition(IReadConsultationState state, ICondition condition)
        {
            var request = _CreateCanBeEnrolledRequest(state.PatientDemographics, condition);
            return await ApiClientResponseHandler.PatientFloreyEnrolmentValidResponse(_apiClient, request);
        }

        private FloreyEnrolmentCanBeEnrolledRequest _CreateCanBeEnrolledRequest(IPatientDemographics patientDemographics, ICondition condition)
        {
            // The organisation id comes from the identity provider, while the enrolment request
            // uses the consultation state's organisation.
            var request = new FloreyEnrolmentCanBeEnrolledRequest
            {
                ValviRelOrgId = _identityProvider.GetOrganisation().ValviRelId,
                PatientExternalIds = patientDemographics.PatientIdentity.ToPatientExternalIdListDto(),
                ConditionId = condition.Id
            };
            return request;
        }

        private valviRel.Shared.DTO.FloreyEnrolmentRequest _CreateEnrolmentRequest(ICondition condition,
            IPatientDemographics patientDemographics, PatientAdviceStatus status,
            OrganisationIdentity organisation, string messageBody, string messageSignoff, FloreySendSchedule sendSchedule, TicketIdentity ticketIdentity, Valvirel.Ticket.PublicDto.PatientThreadAssignee floreyAssignee)
        {
            // The mapper fills the shared patient and organisation fields. The enrolment-specific
            // fields are set on the returned object below. The SendSmsViaNhsApp flag is read at
            // request time.
            var messageTemplateRequest = MessagePatientRequestMapper
                .GetPopulatePatientDetails<valviRel.Shared.DTO.FloreyEnrolmentRequest>
                    (organisation, status, patientDemographics, ticketIdentity, floreyAssignee, _appSettings.IsFeatureEnabled(FeatureName.SendSmsViaNhsApp));

            messageTemplateRequest.ConditionId = condition.Id;
            messageTemplateRequest.ConditionName = condition.Name;

            // This is the server's local offset at the moment of the request. For example, UTC+1
            // gives 60. DateTimeOffset offsets are whole minutes, so the int cast drops nothing.
            var timezoneOffsetMinutes = DateTimeOffset.Now.Offset.TotalMinutes;
            messageTemplateRequest.TimezoneOffsetMinutes = (int)timezoneOffsetMinutes;
            messageTemplateRequest.TextMessageGreeting = _DetermineTextMessageGreeting(patientDemographics);
            messageTemplateRequest.TextMessageBody = messageBody;
            messageTemplateRequest.TextMessageFooter = messageSignoff;
            // SendTime is the first scheduled time and is null when ScheduleTimes is null. The
            // full list is sent alongside it.
            messageTemplateRequest.SendTime = sendSchedule.ScheduleTimes?.FirstOrDefaultStruct();
            messageTemplateRequest.ScheduleTimes = sendSchedule.ScheduleTimes;
            // Built from the advice instance id, so instance 42 gives "Florey_42".
            messageTemplateRequest.ClientMessageId = $"Florey_{status.InstanceId}";
            return messageTemplateRequest;
        }

        private static string _DetermineTextMessageGreeting(IPatientDemographics patientDemographics)
        {
            var patientName = patientDemographics.PatientName;
            // Age in whole years from the date of birth, or null when the date of birth is
            // unknown, for the greeting renderer to use.
            var ageSpan = patientDemographics.DateOfBirth == null ? (int?)null : DateOfBirthData.From(patientDemographics.DateOfBirth.Value).AgeSpan.YearComponent;
            return MessageRenderer.RenderGreeting(ageSpan, patientName.Title, patientName.CallingName, patientName.Surname, false);
        }
    }
}
