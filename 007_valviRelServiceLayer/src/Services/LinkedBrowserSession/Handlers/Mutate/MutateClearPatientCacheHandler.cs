namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Mutate;

using System;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;

/// <summary>
/// mediates between the outbox pattern and the service which clears the current patient's cache
/// </summary>
public class MutateClearPatientCacheHandler : IRequestHandler {
    private readonly ISchedulerProvider _schedulerProvider;
    private readonly IPatientProvider _patientProvider;

    private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;
    private readonly PatientIdentity _patientIdentity;

    public MutateClearPatientCacheHandler(
        Guid requestId,
        int workspaceId,
        ISchedulerProvider schedulerProvider,
        IPatientProvider patientProvider,
        PatientExternalIdentityDto patientExternalIdentityDto
    ) {
        _patientIdentity = PatientIdentityMapper.MapToPatientId(patientExternalIdentityDto);
        _schedulerProvider = schedulerProvider;
        _patientProvider = patientProvider;

        _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
    }

    private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.MutateClearPatientCache;

    public IObservable<NativeToWebMessage>
        GetObservableMessages() =>
        ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, _ClearPatientCache);
    
    private NativeToWebMessage _ClearPatientCache() {
        _patientProvider.OnPatientWorkflowFinished(_patientIdentity);
        return _nativeToWebMessageFactory.CreateSuccessMessage();
    }

    public WebToNativeMessageType MessageType { get => WebToNativeMessageType.MutateClearPatientCache; }
}
