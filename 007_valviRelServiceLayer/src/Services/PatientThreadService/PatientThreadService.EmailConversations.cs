/*
 * Handles the email-conversation side of the patient thread service: it writes a sent message into
 * the patient record, posts assignment and patient-matching requests, uploads and downloads
 * attachments, and reads or sets per-user interface flags. Server calls go through _PostWithOrgId
 * and _WithOrgId, which resolve the organisation id first and fail without sending when it cannot
 * be found. A record write builds consultation items with
 * _GenerateConsultationItemsForUnwrittenMessages, hands them to the write-to-record orchestrator,
 * tracks the outcome and then marks the message as written in the current organisation's email
 * model. Flags are stored in local persistence and copied into the email model when one exists.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.ClinicianMessaging;
using valviRel.ServiceLayer.Services.WriteToRecord;
using valviRel.Shared.Attachments;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EmailMessagesDto = valviRel.Shared.DTO.ExternalEmail.ConversationUpdateCollection;
using MedicalCode = valviRel.Shared.MedicalRecord.MedicalCode;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public partial class PatientThreadService
        : IDisposable
        , IPatientThreadService
        , IExternalEmailService
    {
        /// <summary>
        /// Builds consultation items from the sent message's address, body and attachment names and
        /// runs the write on a task through _systemCalls. Tracking happens whether or not the write
        /// succeeded. Only a successful write marks the message as written, and the method returns
        /// Fail for an unmatched patient or a failed write.
        /// </summary>
        public async Task<Result> WriteOutgoingMessageToRecord(
            ExternalEmailSentResponse sentMessageResponse,
            PatientIdentity patientIdentity,
            string emailAddress,
            string emailBody,
            ImmutableArray<string> attachmentNames,
            ImmutableArray<MedicalCodeIdentity> additionalSnomedCodes
        )
        {
            // Checked before any items are built, so nothing is written or tracked for an
            // unmatched patient.
            if (patientIdentity.IsUnmatched())
            {
                Log.Warning("Solvelin: Cannot write outgoing message to record for unmatched patient");
                return Result.Fail("Cannot write outgoing message to record when for unmatched patient");
            }

            // No unwritten emails are passed, so the items are only the additional code comments
            // plus the outgoing message's own coded comment and text.
            var consultationItems = await _GenerateConsultationItemsForUnwrittenMessages(
                ImmutableArray<EmailMessage>.Empty,
                emailAddress,
                emailBody,
                attachmentNames,
                additionalSnomedCodes
            );

            var writeToRecordResult = await _systemCalls.TaskRun(() => _writeToRecordOrchestrator.WriteToRecord(
                patientIdentity,
                consultationItems,
                nameof(WriteOutgoingMessageToRecord)));

            // Attachment count, total size and failure count are read back from the generated
            // items so the tracker can report them next to the write outcome.
            var (attachmentCount, totalAttachmentSize, failedAttachmentCount) = PatientThreadWriteToRecordOrchestrator.GetAttachmentDetails(consultationItems);
            _patientThreadTracker.TrackWriteToRecord(writeToRecordResult.Success, sentMessageResponse.Id, "ClinicianMessage", attachmentCount,
                totalAttachmentSize, failedAttachmentCount, true, sentMessageResponse.EmailConversationId);

            if (writeToRecordResult.Success)
            {
                // If there is no email model for the current organisation, the written flag is not
                // updated, but the method still returns success because the record write itself
                // succeeded.
                var emailModelForCurrentOrg = _dataModel.GetEmailModelForCurrentOrg(nameof(WriteOutgoingMessageToRecord));
                if (emailModelForCurrentOrg != null)
                {
                    await emailModelForCurrentOrg.UpdateWrittenToRecord(
                        sentMessageResponse.CaseReference,
                        patientIdentity,
                        (sentMessageResponse.Id, EmailMessageType.Outgoing));

                }
                return Result.Succeed();
            }
            return Result.Fail("Failed to write outgoing message to record");
        }
        /// <summary>
        /// Only a UserAssignee is accepted. Null and every other AssigneeBase subtype fail before
        /// any request is built. The server reply goes through _ProcessResponseFromServer so the
        /// local email model sees the returned conversation updates.
        /// </summary>
        public async Task<Result> AssignConversationToUserAsync(PatientEmailConversation conversation, AssigneeBase assignee, string notes)
        {
            if (assignee is null)
                return Result.Fail("Cannot assign a null user to a conversation");

            if (assignee is not UserAssignee userAssignee)
                return Result.Fail("Can only assign a user to a conversation");


            var request = new AssignConversationRequest
            {
                NewAssigneeUserId = userAssignee.User.Id,
                Notes = notes
            };

            var response = await this._PostWithOrgId(orgId => ApiClientResponseHandler.AssignConversationToUserWithResponse(_apiClient, orgId.Id, conversation.EmailConversationId, request));

            return _ProcessResponseFromServer(response);
        }
        /// <summary>
        /// Rejects an unmatched identity locally. Otherwise the identity is converted to its
        /// external DTO form for the request.
        /// </summary>
        public async Task<Result> MatchPatientToConversationAsync(PatientThreadPatient patient, PatientEmailConversation conversation)
        {
            var patientIdentity = patient.PatientIdentity;
            if (patientIdentity.IsUnmatched())
                return Result.Fail("Cannot match the unmatched patient to a conversation");

            var request = new PatientMatchingRequest
            {
                PatientId = patientIdentity.ToPatientExternalIdentityDto()
            };

            var response = await this._PostWithOrgId(orgId => ApiClientResponseHandler.MatchPatientToConversationWithResponse(_apiClient, orgId.Id, conversation.EmailConversationId, request));

            return this._ProcessResponseFromServer(response);
        }
        /// <summary>
        /// Needs no patient, so it only requires the conversation id and a resolvable organisation.
        /// </summary>
        public async Task<Result> UnmatchPatientFromConversationAsync(PatientEmailConversation conversation)
        {
            var response = await this._PostWithOrgId(orgId => ApiClientResponseHandler.UnmatchPatientFromConversationWithResponse(_apiClient, orgId.Id, conversation.EmailConversationId));

            return this._ProcessResponseFromServer(response);
        }
        public bool UserHasSentMessageBefore()
        {
            // A null value means the flag was never recorded, and it is treated as false.
            return _localPersistence.GetUserExternalEmailFeatureUsed() ?? false;
        }
        public bool GetUserHasClosedUnassignedBanner()
        {
            return _localPersistence.GetUserHasClosedSolvelinUnassignedBanner();
        }
        public void SetUserHasClosedUnassignedBanner()
        {
            _localPersistence.SetUserHasClosedSolvelinUnassignedBanner();
        }


        /// <summary>
        /// An attachment with null contents is rejected locally, before the organisation id is
        /// resolved or any upload is attempted.
        /// </summary>
        public async Task<WrappedResult<ExternalEmailUploadAttachmentResponse>> UploadAttachment(Attachment attachment, CancellationToken cancellationToken)
        {
            if (attachment.Contents == null)
                return WrappedResult.Fail<ExternalEmailUploadAttachmentResponse>("This file has no contents");

            return await this._PostWithOrgId(orgId => ApiClientResponseHandler.ExternalEmailUploadAttachmentWithResponse(_apiClient, orgId.Id, attachment, cancellationToken));
        }

        /// <summary>
        /// Observable.FromAsync runs the request on the thread-pool scheduler for each
        /// subscription. A failed response yields an empty array rather than an error, so
        /// subscribers cannot tell a failure from an empty service list.
        /// </summary>
        public IObservable<ImmutableArray<EmailContactService>> GetObservableAllServices()
        {
            return Observable.FromAsync(async () =>
            {
                var response = await this._PostWithOrgId(orgId => ApiClientResponseHandler.ExternalEmailGetServicesWithResponse(_apiClient, orgId.Id));

                if (!response.Success)
                    return ImmutableArray<EmailContactService>.Empty;

                return response.Result.Services.Select(_MapExternalEmailContactService).ToImmutableArray();
            }, _schedulerProvider.ThreadPool);
        }

        /// <summary>
        /// Works the same way as the services query: a failure becomes an empty array, and a
        /// success maps each institution to the contact type.
        /// </summary>
        public IObservable<ImmutableArray<EmailContactInstitution>> GetObservableAllInstitutions()
        {
            return Observable.FromAsync(async () =>
            {
                var response = await this._PostWithOrgId(orgId => ApiClientResponseHandler.ExternalEmailGetInstitutionsWithResponse(_apiClient, orgId.Id));

                if (!response.Success)
                    return ImmutableArray<EmailContactInstitution>.Empty;

                return response.Result.Institutions.Select(_MapExternalEmailContactInstitution).ToImmutableArray();
            }, _schedulerProvider.ThreadPool);
        }

        public IClinicianMessagingService GetClinicianMessagingService()
        {
            // Returns the current organisation's email model, which can be null when none exists.
            return _dataModel.GetEmailModelForCurrentOrg(nameof(GetClinicianMessagingService));
        }


        public IObservable<bool> GetObservableHasOpenedSolvelin()
        {
            // When there is no email model, Observable.Empty completes without emitting, so
            // subscribers receive no value at all rather than false.
            return _dataModel.GetEmailModelForCurrentOrg(nameof(GetObservableHasOpenedSolvelin))?.GetObservableHasOpenedSolvelin()
                ?? Observable.Empty<bool>();
        }

        public bool GetHasOpenedSolvelin()
        {
            return _dataModel.GetEmailModelForCurrentOrg(nameof(GetHasOpenedSolvelin))?.GetHasOpenedSolvelin()
                ?? false;
        }

        public void SetHasOpenedSolvelin()
        {
            // The flag is persisted locally first and then mirrored into the in-memory model if
            // one exists.
            _localPersistence.SetUserHasOpenedSolvelin();
            _dataModel.GetEmailModelForCurrentOrg(nameof(SetHasOpenedSolvelin))?.SetHasOpenedSolvelin(true);
        }

        public IObservable<bool> GetObservableHasOpenedDirectory()
        {
            return _dataModel.GetEmailModelForCurrentOrg(nameof(GetObservableHasOpenedDirectory))?.GetObservableHasOpenedDirectory()
                ?? Observable.Empty<bool>();
        }

        public bool GetHasOpenedDirectory()
        {
            return _dataModel.GetEmailModelForCurrentOrg(nameof(GetHasOpenedDirectory))?.GetHasOpenedDirectory()
                ?? false;
        }

        public void SetHasOpenedDirectory()
        {
            _localPersistence.SetUserHasOpenedDirectory();
            // The first-opened time is set only once. Later opens keep the original time, which
            // drives the 14-day expiry in GetHasDismissedOrExpiredDirectoryWelcome.
            if (_localPersistence.GetUserFirstOpenedDirectory() is null)
            {
                _localPersistence.SetUserFirstOpenedDirectory(_systemCalls.DateTimeNow);
            }

            _dataModel.GetEmailModelForCurrentOrg(nameof(SetHasOpenedDirectory))?.SetHasOpenedDirectory(true);
        }

        /// <summary>
        /// True once the welcome is dismissed. Otherwise it is true only if the directory was first
        /// opened more than 14 days ago. For example, a first open 20 days ago is earlier than now
        /// minus 14 days, so the result is true. A first open 10 days ago gives false, and so does
        /// a directory never opened.
        /// </summary>
        public bool GetHasDismissedOrExpiredDirectoryWelcome()
        {
            var hasDismissed = _localPersistence.GetUserHasDismissedDirectoryWelcome();

            var dirOpen = _localPersistence.GetUserFirstOpenedDirectory();
            if (!hasDismissed)
            {
                if (dirOpen is not null)
                {
                    return dirOpen < _systemCalls.DateTimeNow.AddDays(-14);
                }
                return false;
            }

            // This line is reached only when hasDismissed is true, so it always returns true.
            return hasDismissed;
        }

        public void SetHasDismissedDirectoryWelcome()
        {
            _localPersistence.SetUserHasDismissedDirectoryWelcome();
        }

        public MedicalCode GetMedicalCode(MedicalCodeIdentity medicalCodeIdentity)
        {
            // Blocks the caller until the medical code provider finishes, by running the lookup on
            // a task and waiting for its result.
            return _systemCalls.TaskRunTask(() => _medicalCodeProvider.GetMedicalCode(medicalCodeIdentity)).GetAwaiterResult();
        }

        /// <summary>
        /// When no organisation id is found, this returns default(T), which is null for reference
        /// types, and the request is never sent.
        /// </summary>
        private async Task<T> _PerformWithOrgId<T>(Func<OrgId, Task<T>> fnSendRequest)
        {
            var orgId = _GetValvirelOrgId();
            if (orgId == null)
            {
                return default(T);
            }

            return await fnSendRequest.Invoke(orgId);
        }

        private async Task _PerformWithOrgId(Func<OrgId, Task> fnSendRequest)
        {
            var orgId = _GetValvirelOrgId();
            if (orgId == null)
            {
                return;
            }

            await fnSendRequest.Invoke(orgId);
        }

        /// <summary>
        /// Adapts a call that returns WrappedHttpResult into the WrappedResult form _WithOrgId
        /// expects. This relies on WrappedHttpResult&lt;TEntity&gt; being usable as
        /// WrappedResult&lt;TEntity&gt; when it is awaited.
        /// </summary>
        private Task<WrappedResult<TEntity>> _PostWithOrgId<TEntity>(Func<OrgId, Task<WrappedHttpResult<TEntity>>> fnSendRequest) where TEntity : class =>
            this._WithOrgId<TEntity>(async orgId => await fnSendRequest(orgId));

        /// <summary>
        /// If the organisation id is null, it fails with "Could not determine organisation" without
        /// calling fnSend. A failed response is re-wrapped through MapFail, and a successful one is
        /// returned as is.
        /// </summary>
        private async Task<WrappedResult<TEntity>> _WithOrgId<TEntity>(Func<OrgId, Task<WrappedResult<TEntity>>> fnSend) where TEntity : class
        {
            var orgId = _GetValvirelOrgId();
            if (orgId == null)
                return WrappedResult.Fail<TEntity>("Could not determine organisation");

            var response = await fnSend(orgId);

            return response.Success
                ? response
                : response.MapFail<TEntity>();
        }

        /// <summary>
        /// Item order is: one empty-text coded comment per additional code; then, only if both
        /// address and body are non-null, the address coded as outgoing followed by the body text
        /// with attachment names; then a coded comment and formatted text for each unwritten email.
        /// For example, two codes, an address and body, and one unwritten email give 2 + 2 + 2 = 6
        /// items.
        /// </summary>
        private async Task<ImmutableArray<ConsultationItem>> _GenerateConsultationItemsForUnwrittenMessages(
            ImmutableArray<EmailMessage> unwrittenEmailsToInclude,
            string emailAddress,
            string emailBody,
            ImmutableArray<string> attachmentNames,
            ImmutableArray<MedicalCodeIdentity> additionalSnomedCodes
        )
        {
            var items = new List<ConsultationItem>();

            foreach (var snomedCodeIdentity in additionalSnomedCodes)
            {
                items.Add(ConsultationItemHelper.CreateComment(string.Empty, codedTerm: await _GetCodedTerm(snomedCodeIdentity)));
            }

            if (emailAddress != null && emailBody != null)
            {
                items.Add(ConsultationItemHelper.CreateComment(emailAddress, codedTerm: await _MapToConsultationText(EmailMessageType.Outgoing)));
                var outgoingMessageText = ConversationItemWriteToRecordOrchestrator.CreateTextForWriteToRecordItem(emailBody, attachmentNames);
                items.Add(ConsultationItemHelper.CreateComment(outgoingMessageText));
            }

            foreach (var unwrittenEmail in unwrittenEmailsToInclude)
            {
                items.Add(ConsultationItemHelper.CreateComment(string.Empty, codedTerm: await _MapToConsultationText(unwrittenEmail.EmailMessageType)));
                var unwrittenMessageText = _CreateTextForUnwrittenEmailWriteToRecordItem(unwrittenEmail);
                items.Add(ConsultationItemHelper.CreateComment(unwrittenMessageText));
            }

            return items.ToImmutableArray();
        }

        private static string _SanitiseFormattingForRecord(string text)
        {
            // Replaces each non-breaking space (U+00A0) with an ordinary space.
            return text.Replace("\u00A0", " ");
        }

        private static string _CondenseWhiteSpaceAddTabs(string text)
        {
            // Each run of CR and LF characters collapses into one newline followed by a tab. For
            // example, "a\r\n\r\nb" becomes "a\n\tb", which drops blank lines and indents
            // continuation lines under the header.
            return Regex.Replace(text, @"[\r\n]+", "\n\t");
        }
        /// <summary>
        /// Produces "dd/MM/yyyy HH:mm to recipient" or "… from sender", then a newline and tab,
        /// then the condensed body. If there are attachments, an "Attachments:" line follows with
        /// each name on its own line behind two tabs.
        /// </summary>
        private string _CreateTextForUnwrittenEmailWriteToRecordItem(EmailMessage email)
        {
            var sb = new StringBuilder();
            sb.Append(email.SentTime.ToString("dd/MM/yyyy HH:mm"));
            // Only the Outgoing type uses the recipient. Every other type, Incoming included, is
            // described by its sender.
            var recipient = email.EmailMessageType == EmailMessageType.Outgoing ? " to " + email.RecipientEmail : " from " + email.SenderEmail;
            sb.Append(recipient);
            sb.Append("\n\t");
            // Whitespace is condensed before non-breaking spaces are replaced, so those spaces are
            // kept as plain spaces and are not affected by the newline regex.
            sb.Append(_SanitiseFormattingForRecord(_CondenseWhiteSpaceAddTabs(email.MessageBody.MainMessage)));
            if (email.Attachments.Length > 0)
            {
                sb.Append("\n\tAttachments:");
                foreach (var attachment in email.Attachments)
                {
                    sb.Append("\n\t\t" + attachment.DisplayName);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Outgoing and Incoming each map to a fixed SNOMED code. Any other type is logged as an
        /// error and returns null, so the caller's comment gets a null coded term.
        /// </summary>
        private async Task<CodedTerm> _MapToConsultationText(EmailMessageType emailType)
        {
            switch (emailType)
            {
                case EmailMessageType.Outgoing:
                    return await _GetCodedTerm("408562003", Scheme.SNOMED);
                case EmailMessageType.Incoming:
                    return await _GetCodedTerm("713776001", Scheme.SNOMED);
                default:
                    Log.Error("Expected valid email type when saving to record. Type was {type}", emailType);
                    return null;
            }
        }

        private Task<CodedTerm> _GetCodedTerm(string code, Scheme scheme)
        {
            return _GetCodedTerm(new MedicalCodeIdentity(code, scheme));
        }
        /// <summary>
        /// Returns null when the provider finds no code; otherwise the code is wrapped as a
        /// single-code term.
        /// </summary>
        private async Task<CodedTerm> _GetCodedTerm(MedicalCodeIdentity codeIdentity)
        {
            var code = await this._medicalCodeProvider.GetMedicalCode(codeIdentity);
            return code is null ? null : CodedTerm.Single(code);
        }
        /// <summary>
        /// Downloads the attachments one at a time. If any download or read fails, it returns null
        /// for the whole set, so callers get either every attachment or none. Items already
        /// collected are discarded.
        /// </summary>
        private async Task<ImmutableArray<ConsultationItem>?> _GenerateConsultationItemsForAttachments(IEnumerable<EmailAttachment> emailAttachments)
        {
            var consultationAttachments = new List<ConsultationItem>();

            foreach (var emailAttachment in emailAttachments)
            {
                // Get file and upload to record
                var response = await PerformSafe.PerformTask(() => _WithOrgId(orgId => _apiClient.ExternalEmailGetAttachment(orgId.Id, emailAttachment.Id)),
                WrappedResult.Fail<HttpResponseMessage>("Failed to retrieve email attachment"),
                                "Failed to retrieve email attachment");

                if (!response.Success)
                {
                    Log.Warning("PatientThread: Could not download email attachment ID {attachmentId}: {error}", emailAttachment.Id, response.Error);
                    return default(ImmutableArray<ConsultationItem>?);
                }

                // On failure the fallback is a null byte array, which the null check below turns
                // into an overall null result.
                var content = await PerformSafe.PerformTask(() => response.Result.Content.ReadAsByteArrayAsync(), (byte[])null,
                    "Failed to read email attachment");

                if (content == null)
                {
                    return default(ImmutableArray<ConsultationItem>?);
                }

                // The display name is passed for three of CreateAttachment's text parameters, and
                // the attachment id is passed as well.
                consultationAttachments.Add(ConsultationItemHelper.CreateAttachment(emailAttachment.Id, emailAttachment.DisplayName, emailAttachment.DisplayName, emailAttachment.DisplayName, content));
            }

            return consultationAttachments.ToImmutableArray();
        }
        /// <summary>
        /// A failed response is returned untouched. On success, the returned conversation updates
        /// go to the current organisation's email model if one is available. The response itself is
        /// always returned, whether or not a model handled it.
        /// </summary>
        private Result _ProcessResponseFromServer(WrappedResult<EmailMessagesDto> response)
        {
            if (response.Success == false)
            {
                return response;
            }

            var emailModel = this._dataModel.GetModelForCurrentOrg(true, nameof(_ProcessResponseFromServer))?.EmailModel;
            if (emailModel is null) { return response; }

            var task = emailModel.HandleResponse(response.Result);

            return response;
        }

        #region IInitialiseService

        public void Initialise()
        {
            _lazyRunOnce.Evaluate();
        }
        #endregion Initialise

    }
}
