namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Query {
    using System;
    using Valvirel.Library.Extensions;
    using valviRel.Domain;
    using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
    using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
    using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
    using valviRel.Shared.Classes;
    using valviRel.Shared.DTO;
    using valviRel.Shared.Patient;
    using Serilog;

    /// <summary>
    /// mediates between the outbox pattern and the service
    /// which fetches patient attachment metadata to send to the WebView
    /// </summary>
    public class QueryPatientRecordAttachmentsHandler : IRequestHandler {
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IPatientProvider _patientProvider;

        private readonly PatientIdentity _patientIdentity;

        public QueryPatientRecordAttachmentsHandler(
            Guid requestId,
            int workspaceId,
            ISchedulerProvider schedulerProvider,
            IPatientProvider patientProvider,
            PatientExternalIdentityDto patientExternalIdentityDto
        ) {
            _schedulerProvider = schedulerProvider;
            _patientProvider = patientProvider;

            _patientIdentity = PatientIdentityMapper.MapToPatientId(patientExternalIdentityDto);

            _nativeToWebMessageFactory =
                new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
        }
        private readonly WebToNativeMessageType _webToNativeMessageType =
            WebToNativeMessageType.QueryPatientRecordAttachments;

        public IObservable<NativeToWebMessage> GetObservableMessages() =>
            ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool,
                () => {
                    if (_patientIdentity == null) {
                        return _nativeToWebMessageFactory.CreateInvalidInputError("Invalid patient");
                    }
                    var isSupported = _patientProvider.CanGetAttachments(_patientIdentity);
                    if (!isSupported.IsEnabled) {
                        return _nativeToWebMessageFactory.CreateMedicalRecordNotSupportedError(
                            isSupported.DisabledMessage);
                    }

                    var result =
                        _patientProvider.GetAttachments(_patientIdentity);

                    if (!result.Success) {
                        return _nativeToWebMessageFactory.CreateMedicalRecordError(
                            $"Error getting attachments: {result.Error}");
                    }

                    Log.Information("QueryPatientRecordAttachmentsHandler: Found {CountAttachments} attachments for patient",
                        result.Result.Length);

                    var attachmentMetadata = new PatientAttachmentsResponse(result.Result.ToImmutableArray(r =>
                        new AttachmentMetadata {
                            DocumentId = r.DocumentId,
                            FileName = r.FileName,
                            DescriptiveText = r.DescriptiveText,
                            AddedAt = r.AddedAt
                        }));
                    return _nativeToWebMessageFactory.CreateSuccessMessage(null, null, null, null, null, null, null,
                        null, attachmentMetadata);
                });

        public WebToNativeMessageType MessageType { get => _webToNativeMessageType; }
    }
}
