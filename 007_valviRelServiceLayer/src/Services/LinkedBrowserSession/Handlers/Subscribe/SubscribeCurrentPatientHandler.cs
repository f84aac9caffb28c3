/*
 * Publishes the clinical system's current patient demographics to the web side. Each provider
 * state from IClinicalSystemService is moved to the thread pool scheduler. It is then mapped
 * either to a success reply with patient data or to one of two medical record errors. The factory
 * fixes the SubscribeCurrentPatient type and the request and workspace ids on each reply.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeCurrentPatientHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribeCurrentPatient;

        public SubscribeCurrentPatientHandler(Guid requestId, int workspaceId, ISchedulerProvider schedulerProvider,
            IClinicalSystemService clinicalSystemService)
        {
            _schedulerProvider = schedulerProvider;
            _clinicalSystemService = clinicalSystemService;
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId,
                workspaceId);
        }

        public IObservable<NativeToWebMessage> GetObservableMessages() =>
            _clinicalSystemService
                .GetObservableCurrentPatientDemographics()
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(_MapNativeMessage);

        public WebToNativeMessageType MessageType => _webToNativeMessageType;

        /// <summary>
        /// A disconnected provider gives the disconnected error even when Item is set. A connected
        /// one gives the not-supported error when Item is null or IsCurrentPatientSupported is
        /// false or null. Past this guard Item is non-null, because a null Item fails the != true
        /// check.
        /// </summary>
        private NativeToWebMessage _MapNativeMessage(ProviderStateResult<ProviderCurrentPatientResult> message)
        {
            if (!message.IsConnected || message.Item?.IsCurrentPatientSupported != true)
            {
                return message.IsConnected
                    ? _nativeToWebMessageFactory.CreateMedicalRecordNotSupportedError()
                    : _nativeToWebMessageFactory.CreateMedicalRecordDisconnectedError();
            }

            // A missing patient result still yields a success reply, but its patient is null.
            var patientResult = message.Item.PatientResult.Result != null
                ? PatientDemographics.MapSharedToDto(message.Item.PatientResult.Result)
                : null;

            return _nativeToWebMessageFactory.CreateSuccessMessage(
                patientResponse: new PatientResponse(patientResult));
        }

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IClinicalSystemService _clinicalSystemService;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;
    }
}
