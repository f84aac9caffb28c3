/*
 * Declares the clinician messaging contract. It covers paged conversation queries, looking up one
 * conversation by case reference, and template lookup. It also covers sending an email with
 * attachments and an optional patient record summary, plus archive, unarchive and mark-read
 * mutations. Conversation changes and hub connection state are exposed as observables alongside
 * the request methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.DTO.ClinicianMessaging;
using ConversationEvent = valviRel.ServiceLayer.Entities.ConversationEvent;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces.ClinicianMessaging
{
    public interface IClinicianMessagingService
    {
        /// <summary>
        /// The updatedBefore cutoff is nullable and is passed together with a count limit and a
        /// cancellation token.
        /// </summary>
        Task<GetConversationsResult> GetConversations(
            ConversationFilter filter,
            DateTimeOffset? updatedBefore,
            int limit,
            CancellationToken cancellationToken);

        UserGroupSummary GetToAssignUserGroup();

        Task<GetConversationResult> GetConversation(string caseReference, CancellationToken cancellationToken);

        IObservable<PatientEmailConversation> ConversationUpdates { get; }

        IObservable<HubConnectionState> HubConnectionStatus { get; }

        Task<GetTemplatesResult> GetTemplates();

        Task<GetTemplateResult> GetTemplateByUseCase(UseCase useCase);

        /// <summary>
        /// Attachments are referenced by id in an ImmutableArray, and the result wraps the external
        /// email send response.
        /// </summary>
        Task<WrappedResult<ExternalEmailSentResponse>> SendMessage(
            string caseReference,
            PatientIdentity patient,
            string toEmail,
            string subject,
            string messageBody,
            ImmutableArray<string> attachmentIds,
            bool withPatientRecordSummary,
            Template selectedTemplate);

        /// <summary>
        /// Archive and Unarchive take a rowVersion along with the id, so each mutation names the
        /// version of the conversation it acts on.
        /// </summary>
        Task<MutationResult> Archive(string id, string rowVersion);

        Task<MutationResult> Unarchive(string id, string rowVersion);

        Task<MutationResult> MarkRead(
            string id,
            IReadOnlyCollection<EmailMessage> messages,
            IReadOnlyCollection<ConversationEvent> events);
    }
}
