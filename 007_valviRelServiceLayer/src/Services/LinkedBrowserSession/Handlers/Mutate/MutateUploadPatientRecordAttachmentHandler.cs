/*
 * Handles a request to upload an attachment from the patient's medical record. _Handle passes
 * through a series of checks, each returning an error reply and stopping at the first failure: the
 * request's patient identity must map, the medical record must allow getting attachments for that
 * patient, the document must be fetched, and the upload must succeed. Only then does the success
 * reply carry the upload response. Every reply carries the request id and workspace id given to
 * the factory in the constructor.
 */
using System;
using System.Threading.Tasks;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Models;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services;
using valviRel.Shared.Attachments;
using valviRel.Shared.Classes;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate
{
    public class MutateUploadPatientRecordAttachmentHandler : IRequestHandler
    {
        private const WebToNativeMessageType _messageType
            = WebToNativeMessageType.MutateUploadPatientRecordAttachment;

        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;
        private readonly int _workspaceId;
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        private readonly IPatientProvider _patientProvider;
        private readonly IAttachmentUploadService _attachmentUploadService;
        
        private readonly UploadPatientRecordAttachmentRequest _request;
        
        public MutateUploadPatientRecordAttachmentHandler(
            Guid requestId,
            int workspaceId,
            IDesktopSchedulerProvider schedulerProvider,
            IPatientProvider patientProvider,
            IAttachmentUploadService attachmentUploadService,
            UploadPatientRecordAttachmentRequest request)
        {
            _workspaceId = workspaceId;
            _request = request;
            _schedulerProvider = schedulerProvider;
            _patientProvider = patientProvider;
            _attachmentUploadService = attachmentUploadService;
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(WebToNativeMessageType.MutateUploadPatientRecordAttachment, requestId, workspaceId);
        }

        public IObservable<NativeToWebMessage> GetObservableMessages()
            => ObservableHelpers.CreateSingleAsync<NativeToWebMessage>(_schedulerProvider.ThreadPool, async obs => obs.OnNext(await _Handle()));

        public WebToNativeMessageType MessageType => WebToNativeMessageType.MutateUploadPatientRecordAttachment;

        private async Task<NativeToWebMessage> _Handle()
        {
            var patientIdentity = PatientIdentityMapper.MapToPatientId(_request.PatientIdentity);
            if (patientIdentity == null)
                return _nativeToWebMessageFactory.CreateInvalidInputError("Invalid patient");

            // The feature check comes before any fetch, so a record that can't serve attachments
            // never reaches GetAttachment.
            var medicalRecordFeatureState = _patientProvider.CanGetAttachments(patientIdentity);
            if (!medicalRecordFeatureState.IsEnabled)
                return _nativeToWebMessageFactory.CreateMedicalRecordNotSupportedError(medicalRecordFeatureState.DisabledMessage ?? "Medical record doesn't support getting attachments");

            var getAttachmentResult = _patientProvider.GetAttachment(patientIdentity, _request.DocumentId);
            if (!getAttachmentResult.Success)
                return _nativeToWebMessageFactory.CreateMedicalRecordError($"Error getting attachment {_request.DocumentId}: {getAttachmentResult.Error}");
            
            var attachment = getAttachmentResult.Result;
            Log.Information("MutateUploadPatientRecordAttachmentHandler: Found attachment with {DocumentId} for patient", attachment.Id);
            
            // The upload gets this handler's workspace id, the fetched attachment and the
            // request's recipient type, and returns an AttachmentUploadResult.
            var attachmentUploadResult = await _attachmentUploadService.Upload(_workspaceId, attachment, _request.RecipientType);
            if (!attachmentUploadResult.Success)
            {
                Log.Information("MutateUploadPatientRecordAttachmentHandler: Error uploading attachment {DocumentId} for patient: {UploadError}", attachment.Id, attachmentUploadResult.Error);
                // Error.Value relies on a failed result carrying an ErrorType, which
                // AttachmentUploadResult.Fail always sets; that type and the helper text are
                // passed on to the error reply.
                return _nativeToWebMessageFactory.CreateErrorMessage(attachmentUploadResult.Error.Value, attachmentUploadResult.HelperText);
            }

            return _nativeToWebMessageFactory.CreateSuccessMessage(mutateUploadPatientRecordAttachment:
                attachmentUploadResult.Result);
        }
    }
}
