/*
 * Applies message templates and per-message edits to the patient advice part of a consultation
 * session's state. Write operations go through _PerformPatientAdviceMessagesUpdate,
 * _PerformPatientAdviceFloreyUpdate or _UpdateMessagesSingleMessage, each given a command type, a
 * predicate over the current value and a mapper that builds the replacement value. Read-only
 * queries such as previews, profanity checks and edit detection project the state with
 * _PerformMapOnConsultationState and return an empty or false result when that projection is null.
 * Template handling switches on the template source: Florey, Pathway, or a single-message source
 * (User, Organisation, ValviRel) that is wrapped as a one-message multi template. Badge dismissal
 * flags are read and written through local persistence and take no session key.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Attachments;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Entities;
using Serilog;
using SelectedSchedule = valviRel.Domain.SelectedSchedule;
using SessionKey = valviRel.Domain.SessionKey;
using Assignee = valviRel.ServiceLayer.Entities.Assignee;
using MultiMessageTemplate = valviRel.Domain.MultiMessageTemplate;

namespace valviRel.ServiceLayer.Services
{
    public partial class MessagePatientService : ServiceBase, IMessagePatientService, IDisposable
    {
        #region Templates
        /// <summary>
        /// Replaces the session's advice messages or Florey selection with content built from the
        /// chosen template; a null template resets the messages instead.
        /// </summary>
        public void ApplyPatientMessageTemplate(SessionKey sessionKey, MessageTemplate? messageTemplate, OutOfHoursDelayResult outOfHoursDelayResult)
        {
            // With no template, the messages become a "none selected" custom-message state stamped
            // with the current time. The out-of-hours delay is passed as null when no delay result
            // was supplied.
            if (messageTemplate == null)
            {
                _PerformPatientAdviceMessagesUpdate(sessionKey, ConsultationStateCommandType.ApplyPatientMessageTemplate,
                    cur => true,
                    (state, _) =>
                        PatientAdviceMessages.CreateNoneSelectedWithCustomTemplateMessage(state.SystemContext, _systemCalls.DateTimeNow, outOfHoursDelayResult?.DelayTime),
                    false);

                return;
            }
            else
            {
                switch (messageTemplate.Source)
                {
                    case MessageTemplate.MessageTemplateSource.Florey:
                    case MessageTemplate.MessageTemplateSource.CustomOrganisationFlorey:
                        // Florey templates are matched by id among all Florey templates; the first
                        // match wins.
                        var domainFloreyTemplate = _messageTemplateService.GetFloreyMessageTemplates()
                            .FirstOrDefault(x => x.Id == messageTemplate.Id);

                        // A missing template only logs a warning and returns, so the session state
                        // is left as it was.
                        if (domainFloreyTemplate == null)
                        {
                            Log.Warning("Could not find florey template with id {FloreyTemplateId}.", messageTemplate.Id);
                            return;
                        }
                        // A template that exists but is not currently available is also rejected
                        // without changing state.
                        if (!domainFloreyTemplate.FloreyAvailability.IsAvailable())
                        {
                            Log.Warning("Selected florey template with id {FloreyTemplateId} not available.", messageTemplate.Id);
                            return;
                        }
                        // Tracking uses the description with sensitive data removed and happens
                        // before the state update is requested.
                        _floreyTracker.TrackSelectedFloreyTemplate(domainFloreyTemplate.GetSafeDescriptionWithoutSensitiveData());
                        // The Florey update reuses the message delay result already in state, not
                        // the outOfHoursDelayResult argument.
                        _PerformPatientAdviceFloreyUpdate(sessionKey, ConsultationStateCommandType.SelectFloreyTemplate,
                            cur => true,
                            (state, _) =>
                            PatientAdviceStatus.CreatePatientAdviceFlorey(state.SystemContext, domainFloreyTemplate, state.PatientAdviceStatus.MessageDelayResult),
                            false);
                        return;
                    case MessageTemplate.MessageTemplateSource.Pathway:
                        var availablePathwayTemplates = _messageTemplateService.GetPathwayTemplates();

                        // SingleOrDefault throws if two pathway templates share the same id,
                        // whereas the Florey lookup takes the first match.
                        var multiTemplate = _GetAllMultiMessageTemplates(availablePathwayTemplates).SingleOrDefault(x => x.Id == messageTemplate.Id);
                        if (multiTemplate == null)
                        {
                            Log.Warning($"Could not find pathway template with id {messageTemplate.Id}.");
                            return;
                        }

                        _smsTracker.TrackSelectedMessageTemplate(multiTemplate.GetSafeDescriptionWithoutSensitiveData());
                        _PerformPatientAdviceMessagesUpdate(sessionKey, ConsultationStateCommandType.ApplyPatientMessageTemplate,
                            cur => true,
                        (state, messages) =>
                        {
                            var patientAdviceMessages = PatientAdviceMessages.CreateFromTemplate(multiTemplate, state.SystemContext, _systemCalls.DateTimeNow, outOfHoursDelayResult?.DelayTime);

                            // An assignee is set only when at least one message in the pathway
                            // allows replies by default. An existing assignee is kept; otherwise
                            // the current user becomes the assignee.
                            return !multiTemplate.MessageTemplates.Any(x => x.AllowReplyByDefault)
                                ? patientAdviceMessages
                                : patientAdviceMessages.WithAssignee(messages.Assignee ?? Assignee.FromUser(state.SystemContext.User.Id).ToDomain());
                        },
                        false);
                        break;
                    case MessageTemplate.MessageTemplateSource.User:
                    case MessageTemplate.MessageTemplateSource.Organisation:
                    case MessageTemplate.MessageTemplateSource.ValviRel:
                        // Single-message sources are wrapped as a one-message multi template with
                        // no delay and order 0, so they reuse the same CreateFromTemplate path as
                        // pathways. The template id is passed through TryParseInt.
                        var domainTemplate = _FindMessageTemplateOrNoTemplateHandlingCustomMessageTemplateDeletion(messageTemplate.Id);

                        var wrappedMessageTemplate = ScheduledMessageTemplate.CreateScheduledMessageTemplate(domainTemplate.Title, domainTemplate.Body,
                            domainTemplate.Source, delay: null, order: 0, templateId: domainTemplate.Id.TryParseInt(), allowReplyByDefault: domainTemplate.AllowReplyByDefault,
                            attachments: domainTemplate.Attachments);

                        var multiTemplateForSingleMessage = MultiMessageTemplate.CreateMultiMessageTemplate(domainTemplate.Id,
                            domainTemplate.Title, domainTemplate.Codes, domainTemplate.Source, domainTemplate.Path,
                            ImmutableArray.Create(wrappedMessageTemplate.Result));

                        _smsTracker.TrackSelectedMessageTemplate(multiTemplateForSingleMessage.Result.GetSafeDescriptionWithoutSensitiveData());
                        _PerformPatientAdviceMessagesUpdate(sessionKey, ConsultationStateCommandType.ApplyPatientMessageTemplate,
                            cur => true,
                            (state, messages) =>
                            {
                                PatientAdviceMessages patientAdviceMessages = PatientAdviceMessages.CreateFromTemplate(multiTemplateForSingleMessage.Result, state.SystemContext, _systemCalls.DateTimeNow, outOfHoursDelayResult?.DelayTime);

                                // Same assignee rule as for pathways, driven by this template's
                                // own reply-by-default flag.
                                return !domainTemplate.AllowReplyByDefault
                                    ? patientAdviceMessages
                                    : patientAdviceMessages.WithAssignee(messages.Assignee ?? Assignee.FromUser(state.SystemContext.User.Id).ToDomain());
                            },
                            false);
                        break;
                    // None and any unrecognised source throw, so callers must pass a template with
                    // a real source.
                    case MessageTemplate.MessageTemplateSource.None:
                    default:
                        throw new ArgumentOutOfRangeException(nameof(messageTemplate.Source), messageTemplate.Source, null);
                }
            }
        }

        /// <summary>
        /// Builds read-only previews of how a template would render for the session's patient, with
        /// one entry per message in the template.
        /// </summary>
        public ImmutableArray<TemplatePreview> RenderTemplatePreview(SessionKey sessionKey, MessageTemplate messageTemplate)
        {
            var data = _PerformMapOnConsultationState(sessionKey, x => new { x.PatientDemographics, x.SystemContext}) ;

            // When the projection yields null, such as when there is no consultation state, an
            // empty array is returned instead of throwing.
            if (data == null)
            {
                return ImmutableArray<TemplatePreview>.Empty;
            }

            // Age is given in whole years from the date of birth, or null when no date of birth is
            // recorded.
            var patient = new MessageTemplatePatient(data.PatientDemographics.DateOfBirth?.GetAgeInYearsInt(),
                data.PatientDemographics.PatientName.Title,
                data.PatientDemographics.PatientName.CallingName,
                data.PatientDemographics.PatientName.Surname);

            // Uses the configured advice signature unless it is null, empty or whitespace. For
            // example, an empty signature with preferred name "X" gives "Thanks, X".
            var signOff = !data.SystemContext.PatientAdviceSignature.IsNullEmptyOrWhiteSpace()
                ? data.SystemContext.PatientAdviceSignature
                : $"Thanks, {data.SystemContext.User.GetPreferredName()}";


            switch (messageTemplate.Source)
            {
                case MessageTemplate.MessageTemplateSource.Florey:
                case MessageTemplate.MessageTemplateSource.CustomOrganisationFlorey:
                    var domainFloreyTemplate = _messageTemplateService.GetFloreyMessageTemplates()
                        .FirstOrDefault(x => x.Id == messageTemplate.Id);

                    // An unknown Florey id logs a warning and yields no previews rather than
                    // throwing.
                    if (domainFloreyTemplate == null)
                    {
                        Log.Warning("Could not find florey template with id {FloreyTemplateId}.", messageTemplate.Id);
                        return ImmutableArray<TemplatePreview>.Empty;
                    }

                    // The code descriptions are looked up asynchronously but waited on here, so this
                    // call blocks until they are resolved.
                    return ImmutableArray.Create(new TemplatePreview(_GetPreviewBody(domainFloreyTemplate, patient, signOff), null, domainFloreyTemplate.SupportArticleUrl, _GetPreviewCodeDescriptions(domainFloreyTemplate.Codes)));
                case MessageTemplate.MessageTemplateSource.Pathway:
                    var availablePathwayTemplates = _messageTemplateService.GetPathwayTemplates();

                    var multiTemplate = _GetAllMultiMessageTemplates(availablePathwayTemplates).SingleOrDefault(x => x.Id == messageTemplate.Id);
                    if (multiTemplate == null)
                    {
                        Log.Warning("Could not find pathway template with id {PathwayTemplateId}.", messageTemplate.Id);
                        return ImmutableArray<TemplatePreview>.Empty;
                    }

                    // Pathways produce one preview per scheduled message. The delay is truncated
                    // to whole days, so 36 hours shows as 1. Every preview carries the whole
                    // pathway's code descriptions, fetched once per message, and no support URL.
                    return multiTemplate.MessageTemplates.ToImmutableArray(x => new TemplatePreview(_GetPreviewBody(x, patient, signOff), (int)x.Delay.TotalDays, null, _GetPreviewCodeDescriptions(multiTemplate.Codes)));
                case MessageTemplate.MessageTemplateSource.User:
                case MessageTemplate.MessageTemplateSource.Organisation:
                case MessageTemplate.MessageTemplateSource.ValviRel:
                    // Single-message templates give exactly one preview with no delay and no
                    // support URL.
                    var domainTemplate = _FindMessageTemplateOrNoTemplateHandlingCustomMessageTemplateDeletion(messageTemplate.Id);

                    return ImmutableArray.Create(
                        new TemplatePreview(_GetPreviewBody(domainTemplate, patient, signOff), null, null, _GetPreviewCodeDescriptions(domainTemplate.Codes)));
                case MessageTemplate.MessageTemplateSource.None:
                default:
                    throw new ArgumentOutOfRangeException(nameof(messageTemplate.Source), messageTemplate.Source, null);
            }
        }

        /// <summary>
        /// Trailing whitespace is trimmed before a blank line and the sign-off are appended. For
        /// example, "Hello\n" becomes "Hello\n\n" followed by the sign-off.
        /// </summary>
        private static string _GetPreviewBody(IMessageTemplate template, MessageTemplatePatient patient, string signOff) =>
            template.Render(patient).TrimEnd() + "\n\n" + signOff;

        /// <summary>
        /// Runs the asynchronous code-description lookup as a task and blocks the caller until it
        /// completes.
        /// </summary>
        private ImmutableArray<string> _GetPreviewCodeDescriptions(ImmutableArray<MedicalCodeIdentity> codes) =>
            _systemCalls.TaskRunTask(() => _GetCodeDescriptions(codes)).GetAwaiterResult();
        #endregion

        #region Message Body & Signof
        /// <summary>
        /// Replaces the body of the message with the given id; the other messages are untouched.
        /// </summary>
        public void UpdateSingleMessageBody(SessionKey sessionKey, string messageId, string messageBody)
        {
            _UpdateMessagesSingleMessage(sessionKey, messageId, message => message.WithMessageBody(messageBody),
                ConsultationStateCommandType.UpdatePatientMessageBody);
        }

        public void UpdateSingleMessageSignoff(SessionKey sessionKey, string messageId, string messageSignoff)
        {
            _UpdateMessagesSingleMessage(sessionKey, messageId, message => message.WithMessageSignoff(messageSignoff),
                ConsultationStateCommandType.UpdatePatientMessageSignoff);
        }

        /// <summary>
        /// Toggling patient responses also makes sure the messages have an assignee. If none is
        /// set, the current user is assigned whether the flag is being turned on or off; an
        /// existing assignee is kept.
        /// </summary>
        public void UpdateSingleMessageAllowPatientResponse(SessionKey sessionKey, string messageId,
            bool shouldAllowPatientResponse)
        {
            _UpdateMessagesSingleMessage(sessionKey, messageId, message => message.WithShouldAllowPatientResponse(shouldAllowPatientResponse),
                ConsultationStateCommandType.UpdatePatientMessageShouldAllowPatientResponse,
                (state, messages) => messages.Assignee == null
                    ? messages.WithAssignee(Assignee.FromUser(state.SystemContext.User.Id).ToDomain())
                    : messages);
        }
        #endregion

        #region Assignee
        /// <summary>
        /// The predicate is true only when the group id or user id differs from the requested
        /// assignee, so re-selecting the same assignee requests no change. A null assignee clears
        /// the current one.
        /// </summary>
        public void UpdateMessagesAssignee(SessionKey sessionKey, Assignee? assignee)
        {
            _PerformPatientAdviceMessagesUpdate(sessionKey,
                ConsultationStateCommandType.UpdatePatientMessagesAssignee,
                cur => cur.Assignee?.UserGroupId != assignee?.UserGroupId || cur.Assignee?.UserId != assignee?.UserId,
                (_, existing) => existing.WithAssignee(assignee?.ToDomain()));
        }

        /// <summary>
        /// Same comparison and clearing rule as UpdateMessagesAssignee, applied to the Florey
        /// workflow.
        /// </summary>
        public void UpdateFloreyAssignee(SessionKey sessionKey, Assignee? assignee)
        {
            _PerformPatientAdviceFloreyUpdate(sessionKey,
                ConsultationStateCommandType.UpdateFloreyAssignee,
                cur => cur.Assignee?.UserGroupId != assignee?.UserGroupId || cur.Assignee?.UserId != assignee?.UserId,
                (_, existing) => existing.WithAssignee(assignee?.ToDomain()));
        }

        #endregion

        #region Nhs Links

        /// <summary>
        /// A null selection clears the message's advice link; otherwise only the name and URL are
        /// copied into a new link.
        /// </summary>
        public void UpdatedSingleMessageNhsChoicesLink(SessionKey sessionKey, string messageId,
            PatientInformationLink selected)
        {
            _UpdateMessagesSingleMessage(sessionKey, messageId,
                message => message.WithAdviceLink(selected is null
                    ? null
                    : new PatientAdviceLink(selected.Name, selected.Url)),
                ConsultationStateCommandType.UpdatePatientMessageSelectPatientAdviceCondition);
        }

        #endregion


        #region Profanity
        /// <summary>
        /// Returns false when there is no state. Otherwise it checks the body and sign-off of every
        /// scheduled message together with the user, demographics and advice patient name.
        /// </summary>
        public bool DoMessagesContainProfaneLanguage(SessionKey sessionKey)
        {
            var data = _PerformMapOnConsultationState(sessionKey, x => new
            {
                x.PatientAdviceStatus,
                x.PatientDemographics,
                x.SystemContext.User
            });

            if (data == null)
            {
                return false;
            }

            // Null-conditional access means a missing advice status or message set passes null
            // names or texts to the check instead of throwing.
            return _DoMessagesContainProfaneLanguage(data.User, data.PatientDemographics, data.PatientAdviceStatus?.PatientName,
                data.PatientAdviceStatus?.AdviceMessages?.ScheduledMessages.SelectMany(x => new[] { x.Message.MessageBody, x.Message.MessageSignoff }));
        }
        #endregion

        #region TemplateEdited

        /// <summary>
        /// Reports whether the user has changed advice content: either a user edit in the active
        /// workflow, or a message list whose shape no longer matches its template.
        /// </summary>
        public bool HasMessageBeenEdited(SessionKey sessionKey)
        {
            var patientAdviceStatus = _PerformMapOnConsultationState(
                sessionKey,
                x => x.PatientAdviceStatus
            );

            if (patientAdviceStatus == null)
            {
                return false;
            }

            // Edits count only for the workflow that is currently active. A modified Florey is
            // ignored while the message workflow is active, and the other way round.
            var hasFloreyBeenEdited = patientAdviceStatus.ActiveWorkflow == AdviceType.FloreyEnrolment &&
                                      patientAdviceStatus.AdviceFlorey.MessageEditState == MessageEditState.ModifiedByUser;
            var hasMessageBeenEdited =
                patientAdviceStatus.ActiveWorkflow == AdviceType.AdviceMessage &&
                patientAdviceStatus.AdviceMessages.ScheduledMessages.Any(x =>
                    x.Message.MessageEditState == MessageEditState.ModifiedByUser);

            var hasSelfBookEdited = patientAdviceStatus.ActiveWorkflow == AdviceType.BookingLink &&
                                    patientAdviceStatus.AdviceSelfBookLink.MessageEditState == MessageEditState.ModifiedByUser;

            if (hasMessageBeenEdited || hasFloreyBeenEdited || hasSelfBookEdited)
            {
                return true;
            }

            // With zero or one scheduled messages and no user edit, the content counts as
            // unedited.
            if (patientAdviceStatus.AdviceMessages.ScheduledMessages.Length <= 1)
            {
                return false;
            }

            // Several messages with no selected template cannot have come from a single template,
            // so they are treated as edited.
            if (patientAdviceStatus.AdviceMessages.SelectedMessageTemplate is null)
            {
                return true;
            }

            // A count mismatch means messages were added or removed. For example, a three-message
            // template with two scheduled messages returns true.
            return patientAdviceStatus.AdviceMessages.SelectedMessageTemplate.MessageTemplates.Length !=
                   patientAdviceStatus.AdviceMessages.ScheduledMessages.Length;
        }
        #endregion

        #region Send Date
        /// <summary>
        /// Sets or clears the send time of one message, converting the schedule choice from the
        /// service-layer enum to the domain enum.
        /// </summary>
        public void UpdateSingleMessageSendDate(SessionKey sessionKey, string messageId, DateTime? sendDate, Entities.SelectedSchedule selectedSchedule)
        {
            _UpdateMessagesSingleMessage(sessionKey, messageId,
                message => message.WithSendTime(sendDate, _MapSelectedSchedule(selectedSchedule)),
                ConsultationStateCommandType.UpdatePatientMessageSendTime);
        }

        /// <summary>
        /// Converts between the service-layer and domain SelectedSchedule enums through
        /// CastEnumDirect.
        /// </summary>
        private static SelectedSchedule _MapSelectedSchedule(Entities.SelectedSchedule selectedSchedule) =>
            selectedSchedule.CastEnumDirect<SelectedSchedule>();

        private static Entities.SelectedSchedule _MapSelectedSchedule(SelectedSchedule selectedSchedule) =>
            selectedSchedule.CastEnumDirect<Entities.SelectedSchedule>();

        #endregion Send Date

        #region DocumentUpload
        /// <summary>
        /// Switches the message's document tracker to its loading state so the upload can be shown
        /// as in progress.
        /// </summary>
        public void MarkDocumentUploadInProgress(SessionKey sessionKey, string messageId) =>
            _MarkDocumentUpload(sessionKey, messageId, ConsultationStateCommandType.DocumentUploadInProgress, msg => msg.WithNewDoc(msg.Message.DocumentTracker.AsLoading()));

        /// <summary>
        /// Returns the message's document tracker to idle when the upload ends.
        /// </summary>
        public void MarkDocumentUploadFinished(SessionKey sessionKey, string messageId) =>
            _MarkDocumentUpload(sessionKey, messageId, ConsultationStateCommandType.DocumentUploadFinished, msg => msg.WithNewDoc(msg.Message.DocumentTracker.BackToIdle()));

        /// <summary>
        /// The predicate is always true, so a state update is requested for every call.
        /// </summary>
        private void _MarkDocumentUpload(SessionKey sessionKey, string messageId, ConsultationStateCommandType type, Func<PatientAdviceMessages.ScheduledMessage, PatientAdviceMessages.ScheduledMessage> map)
        {
            _PerformPatientAdviceMessagesUpdate(sessionKey,
                type,
                _ => true,
                (_, existing) => _UpdateMessageInMessages(existing, messageId, map));
        }

        /// <summary>
        /// Uploads an attachment for one message. It locates the message by id (null if absent),
        /// marks the upload as in progress, and on completion stores a new document tracker on that
        /// message.
        /// </summary>
        public Task<WrappedResult<string>> UpdateSingleMessageUploadDocumentAsync(SessionKey sessionKey,
            string messageId, Attachment attachment)
            => _UploadDocument(sessionKey, attachment, state => state.PatientAdviceStatus.AdviceMessages.ScheduledMessages
                .FirstOrDefault(x => x.Id == messageId)?.Message,
                () => MarkDocumentUploadInProgress(sessionKey, messageId),
                (response, documentId, fileLink) =>
                {
                    // The completion update is guarded by _ShouldUpdateMessageInMessages, matching
                    // on the message id.
                    _PerformPatientAdviceMessagesUpdate(sessionKey,
                        ConsultationStateCommandType.UpdatePatientMessageAttachDocument,
                        cur => _ShouldUpdateMessageInMessages(cur, messageId, m => m.Id == messageId),
                        (_, existing) => _UpdateMessageInMessages(existing, messageId, msg =>
                        {
                            // The tracker is built from the attachment, the message's current
                            // state, the upload response, the document id and the file link.
                            var documentTracker = _GetDocumentTracker(attachment, msg.Message, response, documentId, fileLink);
                            return msg.WithNewDoc(documentTracker);
                        }));
                });

        #endregion

        #region Badges
        /// <summary>
        /// Badge flags live in local persistence rather than in session state, so a dismissal is
        /// not tied to any one consultation.
        /// </summary>
        public bool GetHasDismissedBadgeOnPatientContactDropdown() =>
            _localPersistence.GetHasDismissedBadgeOnPatientContactDropdown();

        public void DismissBadgeOnPatientContactDropdown() =>
            _localPersistence.SetHasDismissedBadgeOnPatientContactDropdown();

        public bool GetHasDismissedBadgeOnPatientContactSolvelinEntryPoint() =>
            _localPersistence.GetHasDismissedBadgeOnPatientContactSolvelinEntryPoint();

        public void DismissBadgeOnPatientContactSolvelinEntryPoint() =>
            _localPersistence.SetHasDismissedBadgeOnPatientContactSolvelinEntryPoint();
        #endregion
    }
}
