/*
 * Publishes the identity of the clinical system's current patient. Provider states from
 * GetObservableCurrentPatientIdentity are moved to the thread pool scheduler. Each becomes either
 * a success reply carrying the identity or a medical record error. The factory built in the
 * constructor gives every reply the SubscribeCurrentPatientIdentity type and the request and
 * workspace ids.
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
    public class SubscribeCurrentPatientIdentityHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribeCurrentPatientIdentity;

        public SubscribeCurrentPatientIdentityHandler(Guid requestId, int workspaceId, ISchedulerProvider schedulerProvider,
            IClinicalSystemService clinicalSystemService)
        {
            _schedulerProvider = schedulerProvider;
            _clinicalSystemService = clinicalSystemService;
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId,
                workspaceId);
        }

        public IObservable<NativeToWebMessage> GetObservableMessages() =>
            _clinicalSystemService
                .GetObservableCurrentPatientIdentity()
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(_MapNativeMessage);

        public WebToNativeMessageType MessageType => _webToNativeMessageType;

        private NativeToWebMessage _MapNativeMessage(ProviderStateResult<ProviderCurrentPatientIdentityResult> message)
        {
            // Not connected gives the disconnected error whatever Item holds. Connected with a
            // null Item, or with a support flag that is false or null, gives the not-supported
            // error. The identity is read only when the flag is exactly true, and Item is then
            // non-null.
            if (!message.IsConnected || message.Item?.IsCurrentPatientSupported != true)
            {
                return message.IsConnected
                    ? _nativeToWebMessageFactory.CreateMedicalRecordNotSupportedError()
                    : _nativeToWebMessageFactory.CreateMedicalRecordDisconnectedError();
            }
            
            // A missing identity is not an error: the null-conditional call leaves it null, and
            // the reply is a success with a null identity.
            var patientIdentity = message.Item.PatientIdentity?.ToPatientExternalIdentityDto();

            return _nativeToWebMessageFactory.CreateSuccessMessage(
                subscribeCurrentPatientIdentity: new PatientIdentityResponse(patientIdentity));
        }

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IClinicalSystemService _clinicalSystemService;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;
    }
}
