/*
 * Streams the reason no current patient is selected to the web side as success messages for one
 * subscription request. GetObservableMessages takes the clinical system service's
 * none-selected-reason stream and moves delivery to the scheduler provider's ThreadPool scheduler.
 * It then maps each value through _MapNativeMessage, which translates the native enum into the
 * outbound failure-reason type. The result is wrapped by a factory bound to this request's id and
 * workspace.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.MedicalRecord;
using System;
using System.Reactive.Linq;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeCurrentPatientFailureReasonHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribeCurrentPatientFailureReason;

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IClinicalSystemService _clinicalSystemService;

        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;

        public SubscribeCurrentPatientFailureReasonHandler(
            Guid requestId,
            int workspaceId,
            ISchedulerProvider schedulerProvider,
            IClinicalSystemService clinicalSystemService)
        {
            _schedulerProvider = schedulerProvider;
            _clinicalSystemService = clinicalSystemService;

            // The factory is built once per handler with the request id and workspace id, so every
            // message this subscription emits carries the same correlation values.
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(
                WebToNativeMessageType.SubscribeCurrentPatientFailureReason,
                requestId,
                workspaceId);
        }

        public IObservable<NativeToWebMessage> GetObservableMessages()
        {
            // The true argument is passed to the clinical system service unchanged, and its effect
            // is decided there. ObserveOn moves the mapping and downstream delivery off the thread
            // that raised the change.
            return _clinicalSystemService
                .GetObservableNoneSelectedReason(true)
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(_MapNativeMessage);
        }

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribeCurrentPatientFailureReason;

        private NativeToWebMessage _MapNativeMessage(NoneSelectedReason? message)
        {
            // Only three reasons are translated, for example AltatecNotRunning becomes
            // AltatecNotOpen. Any other value, and a null input, both map to null, so the web side
            // still receives a success message whose reason is null.
            var mapped = message.HasValue ?
                message.Value == NoneSelectedReason.AltatecNotResponding ? CurrentPatientFailureReason.AltatecNotResponding :
                message.Value == NoneSelectedReason.AltatecNotRunning ? CurrentPatientFailureReason.AltatecNotOpen :
                message.Value == NoneSelectedReason.MultipleALTATECWindows ? CurrentPatientFailureReason.MultipleAltatecInstances :
                (CurrentPatientFailureReason?)null :
                null;
            return _nativeToWebMessageFactory.CreateSuccessMessage(subscribeCurrentPatientFailureReason: new CurrentPatientFailureReasonResponse(mapped));
        }
    }
}
