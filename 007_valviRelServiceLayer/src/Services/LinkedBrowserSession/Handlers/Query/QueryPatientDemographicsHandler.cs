using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Query {
    /// <summary>
    /// mediates between the outbox pattern and the service
    /// which fetches patient demographics to send to the WebView
    /// </summary>
    public class QueryPatientDemographicsHandler : IRequestHandler {
        private readonly int _workspaceId;

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IPatientDemographicsService _patientDemographicsService;
        private readonly bool _pushToServer;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;
        private readonly PatientIdentity _patientIdentity;

        public QueryPatientDemographicsHandler(
            Guid requestId,
            int workspaceId,
            ISchedulerProvider schedulerProvider,
            IPatientDemographicsService patientDemographicsService,
            PatientExternalIdentityDto patientExternalIdentityDto,
            bool? pushToServer
        ) {
            _patientIdentity = PatientIdentityMapper.MapToPatientId(patientExternalIdentityDto);
            _workspaceId = workspaceId;
            _schedulerProvider = schedulerProvider;
            _patientDemographicsService = patientDemographicsService;
            _nativeToWebMessageFactory =
                new NativeToWebMessageFactory(_webToNativeMessageType, requestId,
                    workspaceId);
            _pushToServer = pushToServer ?? true;
        }
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.QueryPatientDemographics;

        public IObservable<NativeToWebMessage> GetObservableMessages() =>
            ObservableHelpers.CreateSingleAsync<NativeToWebMessage>(_schedulerProvider.ThreadPool,
                _FetchDemographicsAndPushToServer);

        public WebToNativeMessageType MessageType { get => WebToNativeMessageType.QueryPatientDemographics; }

        private async Task _FetchDemographicsAndPushToServer(IObserver<NativeToWebMessage> obs) {
            if (_patientIdentity == null) {
                var invalidInputMessage = _nativeToWebMessageFactory.CreateInvalidInputError("Invalid patient");
                obs.OnNext(invalidInputMessage);
                return;
            }

            var materialisedPatientDemographics = _pushToServer
                ? await _patientDemographicsService.FetchDemographicsAndPushToServer(_workspaceId, _patientIdentity)
                : MaterialisedPatientDemographics.CreateDemographicsOnly(
                    _patientDemographicsService.FetchPatientDemographics(_patientIdentity));
            var message =
                materialisedPatientDemographics?.Demographics?.PatientIdentity == null
                    ? _nativeToWebMessageFactory.CreateRequestFailedError(null)
                    : _nativeToWebMessageFactory.CreateSuccessMessage(null, null, null, null, null, null,
                        _MapToResponse(materialisedPatientDemographics)
                    );
            obs.OnNext(message);
        }

        private MaterialisedPatientResponse _MapToResponse(
            MaterialisedPatientDemographics materialisedPatientDemographics) =>
            new MaterialisedPatientResponse(materialisedPatientDemographics.ValvirelId,
                PatientDemographics.MapSharedToDto(materialisedPatientDemographics.Demographics));
    }
}
