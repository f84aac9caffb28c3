/*
 * Turns patient and clinician attachments into consultation items for writing to a medical record.
 * Patient attachments are taken from all responses, with deleted ones skipped. Each becomes either
 * a link item pointing at an API URI chosen by owner type, or is downloaded, typed from its
 * content headers, shrunk if it is a large photo, and added as both a link item and a file item.
 * Clinician attachments on a conversation message are downloaded one by one and added as file
 * items. Both builders stop at the first failure and return a BuildAttachmentsError instead of a
 * partial list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using static valviRel.ServiceLayer.Entities.PatientThreadContentFlorey;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.Shared.Constants;
using valviRel.Shared.MedicalRecord;
using Valvirel.Ticket.PublicDto;
using Valvirel.Ticket.PublicDto.Conversations;
using Valvirel.Ticket.PublicDto.Conversations.Contents;
using Serilog;
using Serilog.Events;
using TicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;

namespace valviRel.ServiceLayer.Services.WriteToRecord
{
    public class AttachmentConsultationItemFactory : IAttachmentConsultationItemFactory
    {
        private readonly IApiClient _apiClient;
        private readonly IImageResizerService _imageResizerService;

        /// <summary>
        /// Both dependencies are stored for the patient builder; the clinician builder uses only
        /// the API client.
        /// </summary>
        public AttachmentConsultationItemFactory(IApiClient apiClient, IImageResizerService imageResizerService)
        {
            _apiClient = apiClient;
            _imageResizerService = imageResizerService;
        }

        /// <summary>
        /// Returns one item per live attachment when createAttachments is false, and two per
        /// attachment (link first, then file) when it is true; an empty input gives an empty
        /// successful array. An unknown owner, a failed download, an unsupported type or an
        /// unreadable body aborts the whole call and discards items already built.
        /// </summary>
        public async Task<WrappedResult<ImmutableArray<ConsultationItem>, BuildAttachmentsError>> BuildPatientAttachments(
            ImmutableArray<Response> contentResponses,
            OrgId orgId,
            PatientKey patientKey,
            bool createAttachments,
            AttachmentOwnerType attachmentOwner)
        {
            var attachments = new List<ConsultationItem>();

            foreach (var attachment in contentResponses.SelectMany(x => x.PatientAttachments).WhereNot(x => x.HasBeenDeleted))
            {
                // Local helper that adds to the shared attachments list; for attachmentType
                // "Photo" it adds an item titled "Patient Photo" and described as "Photo submitted
                // by patient".
                void AddUriAsAttachment(PatientAttachment patientAttachment, string attachmentType, Uri uri) =>
                    attachments.Add(
                        ConsultationItemHelper.CreateAttachment(
                            patientAttachment.AttachmentId,
                            $"Patient {attachmentType}",
                            $"{attachmentType} submitted by patient",
                            uri));

                // Link-only path: nothing is downloaded, so the item records only where the file
                // can be fetched, and its kind is the generic "Attachment".
                if (createAttachments == false)
                {
                    Uri floreyAttachmentUri;
                    // Triage attachments are addressed by organisation and attachment ID alone;
                    // the other two owners also need the patient's server ID.
                    switch (attachmentOwner)
                    {
                        case AttachmentOwnerType.FloreyResponse:
                            floreyAttachmentUri = _apiClient.GetPatientAttachmentUri(orgId.Id, patientKey.ServerId, attachment.AttachmentId);
                            break;
                        case AttachmentOwnerType.TriageRequest:
                            floreyAttachmentUri = _apiClient.GetTriageAttachmentUri(orgId.Id, attachment.AttachmentId);
                            break;
                        case AttachmentOwnerType.AppointmentRequest:
                            floreyAttachmentUri = _apiClient.GetAppointmentRequestAttachmentUri(orgId.Id, patientKey.ServerId, attachment.AttachmentId);
                            break;
                        default:
                            Log.Error("Unexpected AttachmentOwnerType when saving to record {attachmentOwner}", attachmentOwner);
                            return AttachmentConsultationItemFactory._WrapError(BuildAttachmentsError.InvalidOwner);
                    }

                    AddUriAsAttachment(attachment, "Attachment", floreyAttachmentUri);
                }
                else
                {
                    WrappedResult<HttpResponseMessage> wrappedAttachmentResponse;
                    // Same owner dispatch as above, but each call fetches the file itself rather
                    // than building its address.
                    switch (attachmentOwner)
                    {
                        case AttachmentOwnerType.FloreyResponse:
                            wrappedAttachmentResponse = await _apiClient.GetPatientAttachment(orgId.Id, patientKey.ServerId, attachment.AttachmentId);
                            break;
                        case AttachmentOwnerType.TriageRequest:
                            wrappedAttachmentResponse = await _apiClient.GetTriageAttachment(orgId.Id, attachment.AttachmentId);
                            break;
                        case AttachmentOwnerType.AppointmentRequest:
                            wrappedAttachmentResponse = await _apiClient.GetAppointmentRequestAttachment(orgId.Id, patientKey.ServerId, attachment.AttachmentId);
                            break;
                        default:
                            Log.Error("Unexpected AttachmentOwnerType when saving to record {attachmentOwner}", attachmentOwner);
                            return AttachmentConsultationItemFactory._WrapError(BuildAttachmentsError.InvalidOwner);
                    }

                    // A single failed download fails the whole batch with FetchFailed; the error
                    // is logged at Information level with the attachment, patient and
                    // organisation.
                    if (wrappedAttachmentResponse.Success == false)
                    {
                        Log.Information(
                            "PatientThread: Could not download attachment ID {attachmentId} for patient {patientId} in organisation {organisationId}: {error}",
                            attachment.AttachmentId,
                            patientKey.ServerId,
                            orgId,
                            wrappedAttachmentResponse.Error);
                        return AttachmentConsultationItemFactory._WrapError(BuildAttachmentsError.FetchFailed);
                    }

                    var content = wrappedAttachmentResponse.Result.Content;
                    (AttachmentType type, string fileExtension) = AttachmentConsultationItemFactory._MapAttachmentTypeWithFileExtension(content.Headers);

                    // Both checks are needed: an unlisted MIME type gives Unknown, while an
                    // application/octet-stream body whose file name has no supported extension
                    // comes back as Document with a null extension.
                    if (type == AttachmentType.Unknown ||
                        fileExtension.IsNullEmptyOrWhiteSpace())
                        return AttachmentConsultationItemFactory._WrapError(BuildAttachmentsError.InvalidType);

                    // The link item reuses the URI the download was actually requested from. It is
                    // added before the body is read, so it precedes the file item in the result.
                    AddUriAsAttachment(attachment, type.ToString(), wrappedAttachmentResponse.Result.RequestMessage.RequestUri);

                    // The fallback value here is null, and a null result is treated below as a
                    // failed read that returns CreateFailed.
                    var data = await PerformSafe
                        .PerformTask(
                            () => content.ReadAsByteArrayAsync(),
                            null,
                            $"PatientThread: Could not get content for attachment ID {attachment.AttachmentId} for patient {patientKey.ServerId} in organisation {orgId}");

                    if (data is not null)
                    {
                        var description = $"{type} submitted by patient";
                        // Random base name with the mapped extension: for example, "k3x9qz1a.v2b"
                        // becomes "k3x9qz1a.jpg". A dotted extension such as ".pdf" from the
                        // octet-stream path gives the same form.
                        var fileName = Path.ChangeExtension(Path.GetRandomFileName(), fileExtension);

                        // Only photos larger than 768_000 bytes are sent for rescaling, with the
                        // same figure as the target size; documents are stored exactly as
                        // downloaded.
                        if (type == AttachmentType.Photo && data.Length > 768_000)
                        {
                            WrappedResult<byte[]> resizedImage = PushProperty.PerformWithPushProperty(
                                () => _imageResizerService.ScaleToSize(data, fileExtension, 768_000),
                                "ImageAttachmentId",
                                attachment.AttachmentId);

                            // If resizing fails or does not reduce the file size, the original image is kept
                            if (resizedImage.Success && resizedImage.Result.Length < data.Length)
                            {
                                // Example: a 1,200,000-byte JPEG rescaled to 700,000 bytes
                                // replaces the data and gets this note appended, so the record
                                // points readers to the uncompressed link item.
                                description += " (compressed file, for original please see photo link in affiliated consultation)";
                                data = resizedImage.Result;
                            }
                        }

                        attachments.Add(
                            ConsultationItemHelper.CreateAttachment(
                                attachment.AttachmentId,
                                $"Patient {type}",
                                description,
                                fileName,
                                data));
                    }
                    else
                        return AttachmentConsultationItemFactory._WrapError(BuildAttachmentsError.CreateFailed);
                }
            }

            return WrappedResult.Create<ImmutableArray<ConsultationItem>, BuildAttachmentsError>(attachments.ToImmutableArray());
        }

        /// <summary>
        /// Downloads each attachment on the given conversation message in input order; an empty
        /// collection yields an empty success. A download whose result is unsuccessful returns
        /// FetchFailed, and an unreadable body returns CreateFailed; either way, earlier items are
        /// discarded.
        /// </summary>
        public async Task<WrappedResult<IReadOnlyCollection<ConsultationItem>, BuildAttachmentsError>> BuildClinicianAttachments(
            OrgId orgId,
            TicketIdentity ticketIdentity,
            ConversationItem conversationItem,
            IReadOnlyCollection<AttachmentLinkedItem> attachments)
        {
            var consultationAttachments = new List<ConsultationItem>();

            foreach (var attachment in attachments)
            {
                // The fallback here is a failed result rather than null, so it is caught by the
                // Success check below; the byte read that follows passes null and tests for null
                // instead.
                var result = await PerformSafe.PerformTask(
                    () => _apiClient.GetConversationMessageAttachment(orgId.Id, ticketIdentity.Id, conversationItem.Id, attachment.Id),
                    WrappedResult.Fail<HttpResponseMessage>("Failed to download conversation attachment"),
                    "Failed to download conversation attachment");

                if (result.Success == false)
                {
                    Log.Information("{message} {attachmentId}: {error}", "Failed to download conversation attachment", attachment.Id, result.Error);
                    return WrappedResult
                        .Fail<IReadOnlyCollection<ConsultationItem>, BuildAttachmentsError>(BuildAttachmentsError.FetchFailed);
                }

                var content = await PerformSafe.PerformTask(
                    () => result.Result.Content.ReadAsByteArrayAsync(),
                    null,
                    "Failed to read conversation attachment");

                if (content == null)
                    return WrappedResult
                        .Fail<IReadOnlyCollection<ConsultationItem>, BuildAttachmentsError>(BuildAttachmentsError.CreateFailed);

                var description = attachment.Description;
                // The attachment's description serves as title, description and file name alike,
                // so unlike patient files, no extension is derived from the content type.
                consultationAttachments.Add(ConsultationItemHelper.CreateAttachment(attachment.Id, description, description, description, content));
            }

            return WrappedResult.Create<IReadOnlyCollection<ConsultationItem>, BuildAttachmentsError>(consultationAttachments);
        }

        /// <summary>
        /// Shared failure wrapper for the patient builder; its success type is the ImmutableArray
        /// struct, so it goes through FailStruct.
        /// </summary>
        private static WrappedResult<ImmutableArray<ConsultationItem>, BuildAttachmentsError> _WrapError(BuildAttachmentsError err) =>
            WrappedResult.FailStruct<ImmutableArray<ConsultationItem>, BuildAttachmentsError>(err);

        /// <summary>
        /// Maps the response MIME type to an attachment kind and extension. The explicit cases
        /// return extensions without a dot, for example image/jpeg gives (Photo, "jpg"). Anything
        /// unlisted logs a warning and gives (Unknown, null), which the caller rejects as
        /// InvalidType.
        /// </summary>
        private static (AttachmentType type, string? fileExtension) _MapAttachmentTypeWithFileExtension(HttpContentHeaders headers)
        {
            var mimeType = headers.ContentType.MediaType;
            return mimeType switch
            {
                "image/bmp" => (AttachmentType.Photo, "bmp"),
                "image/gif" => (AttachmentType.Photo, "gif"),
                "image/png" => (AttachmentType.Photo, "png"),
                "image/jpeg" => (AttachmentType.Photo, "jpg"),
                "image/tiff" => (AttachmentType.Photo, "tif"),
                "application/msword" => (AttachmentType.Document, "doc"),
                "application/vnd.openxmlformats-officedocument.wordprocessingml.document" => (AttachmentType.Document, "docx"),
                "application/pdf" => (AttachmentType.Document, "pdf"),
                "application/octet-stream" => _InferTypeAndExtensionFromApplicationOctetStream(headers),
                _ => _MapAttachmentWithDefaultValue(mimeType),
            };

            (AttachmentType type, string? fileExtension) _MapAttachmentWithDefaultValue(string? mediaType)
            {
                Log.Warning("Unsupported attachment mime-type: {mimeType}", mediaType ?? string.Empty);
                return (AttachmentType.Unknown, null);
            }

            (AttachmentType type, string? fileExtension) _InferTypeAndExtensionFromApplicationOctetStream(HttpContentHeaders httpHeaders)
            {
                // The Content-Disposition file name may be quoted, so quotes are trimmed first:
                // scan.pdf wrapped in quotes yields ".pdf", keeping the dot. A missing header or
                // file name yields null.
                var fileExtensionFromFileName = Path.GetExtension(httpHeaders.ContentDisposition?.FileName?.Trim('"'));
                // Exact, case-sensitive string match against the supported list; a miss leaves
                // supportedExtension null.
                var supportedExtension = MessagePatientDocumentAttachConstants.SupportedDocumentFileExtensions.FirstOrDefault(x => x == fileExtensionFromFileName);
                if (supportedExtension == null)
                    Log.Warning("Unsupported application/octet-stream file extension: {fileExtension}", fileExtensionFromFileName);
                // Always reported as Document, even when no extension matched; the null extension
                // then makes the caller return InvalidType.
                return (AttachmentType.Document, supportedExtension);
            }
        }
    }
}
