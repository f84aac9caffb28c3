/*
 * Declares how attachment data becomes medical-record consultation items, with one method for
 * patient content responses and one for a clinician conversation item and its linked attachments.
 * Both return a WrappedResult that carries a BuildAttachmentsError on failure, so callers check it
 * before using the items.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto.Conversations;
using Valvirel.Ticket.PublicDto.Conversations.Contents;
using valviRel.ServiceLayer.Entities;
using static valviRel.ServiceLayer.Entities.PatientThreadContentFlorey;
using valviRel.ServiceLayer.Services.Attachments;
using valviRel.ServiceLayer.Services.Webview;
using valviRel.ServiceLayer.Services.WriteToRecord;
using ConsultationItem = valviRel.Shared.MedicalRecord.ConsultationItem;

namespace valviRel.ServiceLayer.Interfaces.WriteToRecord
{
    public interface IAttachmentConsultationItemFactory
    {
        /// <summary>
        /// The patient path yields an ImmutableArray, while the clinician path yields an
        /// IReadOnlyCollection.
        /// </summary>
        Task<WrappedResult<ImmutableArray<ConsultationItem>, BuildAttachmentsError>> BuildPatientAttachments(ImmutableArray<Response> contentResponses,
            OrgId orgId, PatientKey patientKey, bool createAttachments, AttachmentOwnerType attachmentOwner);
        Task<WrappedResult<IReadOnlyCollection<ConsultationItem>, BuildAttachmentsError>> BuildClinicianAttachments(
            OrgId orgId, Valvirel.Ticket.PublicDto.TicketIdentity ticketIdentity, ConversationItem conversationItem,
            IReadOnlyCollection<AttachmentLinkedItem> attachments);
    }
}
