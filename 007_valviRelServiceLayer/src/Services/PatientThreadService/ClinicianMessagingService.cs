using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.ClinicianMessaging;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ClinicianMessaging;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.Patient;
using ConversationEvent = valviRel.ServiceLayer.Entities.ConversationEvent;
using Directory = valviRel.Shared.DTO.ExternalEmail.Directory;
using HubConnectionState = valviRel.ServiceLayer.Entities.HubConnectionState;
using Template = valviRel.ServiceLayer.Entities.ClinicianMessaging.Template;
using UseCase = valviRel.ServiceLayer.Entities.ClinicianMessaging.UseCase;

namespace valviRel.ServiceLayer.Services.ClinicianMessaging
{
    /// <summary>
    /// One org's email model: its contacts and subscribed directories, whether the user has
    /// opened the email and directory screens, and the org's email conversations on the server.
    /// </summary>
    public class ClinicianMessagingService : IClinicianMessagingService
    {
        private readonly OrgId _orgId;
        private readonly IApiClient _apiClient;
        private readonly IIdentityProvider _identityProvider;
        private readonly LatestValueObservable<ImmutableArray<EmailContact>> _contacts =
            LatestValueObservable.CreateStructEquality(ImmutableArray<EmailContact>.Empty);
        private readonly LatestValueObservable<(ImmutableArray<Directory> Directories, string OrganisationDirectoryId)> _subscribedDirectories =
            LatestValueObservable.CreateStructEquality((ImmutableArray<Directory>.Empty, (string)null));
        private readonly LatestValueObservable<bool> _hasOpenedSolvelin;
        private readonly LatestValueObservable<bool> _hasOpenedDirectory;
        private readonly DisposeSafeSubject<PatientEmailConversation> _conversationUpdates = DisposeSafe.CreateSubject<PatientEmailConversation>();
        private readonly LatestValueObservable<Summary> _summary = LatestValueObservable.CreateObjectEquality<Summary>(null);

        public ClinicianMessagingService(OrgId orgId, IApiClient apiClient, IIdentityProvider identityProvider, IOrganisationClientPush pushClient, ILocalPersistence localPersistence)
        {
            _orgId = orgId;
            _apiClient = apiClient;
            _identityProvider = identityProvider;
            _hasOpenedSolvelin = LatestValueObservable.CreateStructEquality(localPersistence.GetUserHasOpenedSolvelin());
            _hasOpenedDirectory = LatestValueObservable.CreateStructEquality(localPersistence.GetUserHasOpenedDirectory());
            HubConnectionStatus = pushClient.GetObservableConnectionState(true);
        }

        public ImmutableArray<EmailContact> Contacts => _contacts.LatestValue;
        public ImmutableArray<Directory> SubscribedDirectories => _subscribedDirectories.LatestValue.Directories;
        public string OrganisationDirectoryId => _subscribedDirectories.LatestValue.OrganisationDirectoryId;

        public IObservable<ImmutableArray<EmailContact>> GetObservableContacts() => _contacts.GetObservable(true);

        public IObservable<(ImmutableArray<Directory> subscribed, string full)> GetObservableSubscribedDirectories()
            => _subscribedDirectories.GetObservable(true).Select(x => (x.Directories, x.OrganisationDirectoryId));

        /// <summary>
        /// The org's email summary (notification states and user groups); null until loaded.
        /// </summary>
        public IObservable<Summary> GetObservableSummary() => _summary.GetObservable(true);

        public void SetContacts(ImmutableArray<EmailContact> contacts) => _contacts.Update(contacts);

        /// <summary>
        /// A contact with the id of one already held replaces it; others are added.
        /// </summary>
        public void AddOrUpdateContacts(ImmutableArray<EmailContact> contacts)
            => _contacts.UpdateFromExisting(existing =>
                existing.RemoveAll(x => contacts.Any(c => c.ExternalEmailContactId == x.ExternalEmailContactId)).AddRange(contacts));

        public void SetSubscribedDirectories(ImmutableArray<Directory> directories, string organisationDirectoryId)
            => _subscribedDirectories.Update((directories, organisationDirectoryId));

        public IObservable<bool> GetObservableHasOpenedSolvelin() => _hasOpenedSolvelin.GetObservable(true);
        public bool GetHasOpenedSolvelin() => _hasOpenedSolvelin.LatestValue;
        public void SetHasOpenedSolvelin(bool value) => _hasOpenedSolvelin.Update(value);

        public IObservable<bool> GetObservableHasOpenedDirectory() => _hasOpenedDirectory.GetObservable(true);
        public bool GetHasOpenedDirectory() => _hasOpenedDirectory.LatestValue;
        public void SetHasOpenedDirectory(bool value) => _hasOpenedDirectory.Update(value);

        public IObservable<PatientEmailConversation> ConversationUpdates => _conversationUpdates.SafeObservable();

        public IObservable<HubConnectionState> HubConnectionStatus { get; }

        /// <summary>
        /// Each conversation the server reports as changed is fetched again and published.
        /// </summary>
        public async Task HandleResponse(ConversationUpdateCollection updates)
        {
            foreach (var caseReference in (updates?.Updates ?? ImmutableArray<ConversationUpdate>.Empty).Select(x => x.CaseReference).WhereNotNull().Distinct())
            {
                await GetConversation(caseReference, CancellationToken.None);
            }
        }

        /// <summary>
        /// Tells the server the message was written to the patient's record, then publishes the
        /// conversation as it now stands.
        /// </summary>
        public async Task UpdateWrittenToRecord(string caseReference, PatientIdentity patientIdentity, (string Id, EmailMessageType Type) message)
        {
            var result = await _apiClient.ExternalEmailMarkAsWrittenToRecord(new ExternalEmailMarkAsWrittenToRecordRequest
            {
                EmailId = message.Id,
                ValviRelOrgId = _orgId.Id,
                PatientExternalIdentity = patientIdentity?.ToPatientExternalIdentityDto(),
                CaseReference = caseReference
            });
            if (result.Success)
            {
                await GetConversation(caseReference, CancellationToken.None);
            }
        }

        public async Task<GetConversationsResult> GetConversations(ConversationFilter filter, DateTimeOffset? updatedBefore, int limit, CancellationToken cancellationToken)
        {
            await _LoadSummaryIfMissing();
            // The folder picks the assignee (the user, the to-assign group, a team, or anyone), the
            // subfolder open, done (archived) or sent conversations.
            var assigneeUserId = filter.FolderId == FolderViewIds.AssignedToYou ? _identityProvider.GetUser().Id : null;
            var assigneeGroupId = filter.FolderId switch
            {
                FolderViewIds.AssignedToYou or FolderViewIds.All => null,
                FolderViewIds.Unassigned => GetToAssignUserGroup()?.UserGroupId,
                _ => filter.FolderId
            };
            var response = await _apiClient.GetConversations(_orgId.Id, limit, updatedBefore, assigneeUserId, assigneeGroupId,
                null, filter.Subfolder == Subfolder.Sent ? true : null, filter.Subfolder == Subfolder.Done, filter.ExcludeRead, filter.Patient, cancellationToken);
            var conversations = response.Success ? response.Result?.Conversations : null;
            return new GetConversationsResult(response.Success, filter, conversations,
                conversations == null || conversations.Count == 0 ? null : conversations.Min(x => x.LastUpdated));
        }

        public UserGroupSummary GetToAssignUserGroup()
            => _summary.LatestValue?.UserGroups.FirstOrDefault(x => x.UserGroupType == valviRel.Shared.DTO.PatientThreadUserGroup.UserGroupType.ToAssign);

        public async Task<GetConversationResult> GetConversation(string caseReference, CancellationToken cancellationToken)
        {
            var response = await _apiClient.ExternalEmailGetConversationWithResponse(_orgId.Id, caseReference, cancellationToken);
            if (!response.Success || response.Result == null)
            {
                return new GetConversationResult(false, null, false);
            }

            var conversation = response.Result.Map(_identityProvider.GetUser().Id, null);
            _conversationUpdates.SafeOnNext(conversation);
            return new GetConversationResult(true, conversation, false);
        }

        public async Task<GetTemplatesResult> GetTemplates()
        {
            var response = await _apiClient.GetSolvelinTemplatesWithResponse(_orgId.Id);
            return response.Success && response.Result != null
                ? new GetTemplatesResult(true, response.Result.Templates.Map())
                : new GetTemplatesResult(false, null);
        }

        public async Task<GetTemplateResult> GetTemplateByUseCase(UseCase useCase)
        {
            var response = await _apiClient.GetSolvelinTemplateByUseCaseWithResponse(_orgId.Id, (Valvirel.ClinicianMessaging.PublicDto.UseCase)useCase);
            return response.Success && response.Result != null
                ? new GetTemplateResult(true, response.Result.Map(useCase))
                : new GetTemplateResult(false, null);
        }

        /// <summary>
        /// A message with no case reference starts a conversation; otherwise it replies in it.
        /// </summary>
        public async Task<WrappedResult<ExternalEmailSentResponse>> SendMessage(string caseReference, PatientIdentity patient, string toEmail, string subject,
            string messageBody, ImmutableArray<string> attachmentIds, bool withPatientRecordSummary, Template selectedTemplate)
        {
            var recipient = new ExternalEmailContact { Email = toEmail };
            var response = string.IsNullOrEmpty(caseReference)
                ? await _apiClient.ExternalEmailSendInitialWithResponse(new ExternalEmailSendInitialRequest
                {
                    ValviRelOrgId = _orgId.Id,
                    Subject = subject,
                    BodyTextContent = messageBody,
                    PatientId = patient?.ToPatientExternalIdentityDto(),
                    Recipient = recipient,
                    ExternalEmailAttachmentIds = attachmentIds,
                    WithPatientRecordSummary = withPatientRecordSummary
                })
                : await _apiClient.ExternalEmailSendReplyWithResponse(new ExternalEmailSendReplyRequest
                {
                    ValviRelOrgId = _orgId.Id,
                    BodyTextContent = messageBody,
                    Recipient = recipient,
                    CaseReference = caseReference,
                    ExternalEmailAttachmentIds = attachmentIds,
                    WithPatientRecordSummary = withPatientRecordSummary
                });
            return response;
        }

        public async Task<MutationResult> Archive(string id, string rowVersion)
            => new MutationResult((await _apiClient.ArchiveClinicianConversation(_orgId.Id, id, rowVersion)).Success);

        public async Task<MutationResult> Unarchive(string id, string rowVersion)
            => new MutationResult((await _apiClient.UnarchiveClinicianConversation(_orgId.Id, id, rowVersion)).Success);

        public async Task<MutationResult> MarkRead(string id, IReadOnlyCollection<EmailMessage> messages, IReadOnlyCollection<ConversationEvent> events)
        {
            var request = new MarkAsReadRequest
            {
                IncomingMessageIds = messages.Where(x => x.EmailMessageType == EmailMessageType.Incoming).ToImmutableArray(x => x.ServerId),
                OutgoingMessageIds = messages.Where(x => x.EmailMessageType == EmailMessageType.Outgoing).ToImmutableArray(x => x.ServerId),
                EventIds = events.ToImmutableArray(x => x.Id)
            };
            return new MutationResult((await _apiClient.MarkClinicianConversationAsRead(_orgId.Id, id, request)).Success);
        }

        private async Task _LoadSummaryIfMissing()
        {
            if (_summary.LatestValue == null) await LoadSummary();
        }

        /// <summary>
        /// Fetches the summary again; a failed fetch keeps the last one.
        /// </summary>
        public async Task LoadSummary()
        {
            var response = await _apiClient.ClinicianMessagingSummaryWithResponse(_orgId.Id);
            if (response.Success && response.Result != null) _summary.Update(response.Result);
        }
    }
}
