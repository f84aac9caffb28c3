/*
 * Publishes medical record connection status to the web side by combining two streams: the
 * clinical system's provider connection and principal user changes that occur without a Valvirel
 * logout. GetObservableMessages pairs the latest value of each stream, switches to the ThreadPool
 * scheduler and builds one success message per pair. _CreateMedicalRecordConnectionResponse turns
 * each pair into the outbound response. It reads the attachment preload setting and the machine id
 * at mapping time. This handler stores the request id and workspace id itself and calls
 * NativeToWebMessage.CreateSuccess directly instead of holding a message factory.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;
using System;
using System.Reactive.Linq;
using ConnectionType = valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound.ConnectionType;
using PrincipalSystemType = valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound.PrincipalSystemType;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeMedicalRecordConnectionHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribeMedicalRecordConnection;

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IClinicalSystemService _clinicalSystemService;
        private readonly IPrincipalSystemSyncService _principalSystemSyncService;
        private readonly IAttachmentService _attachmentService;
        private readonly IApplicationContextProvider _applicationContextProvider;
        /// <summary>
        /// Kept so every message built in GetObservableMessages is tagged with the request and
        /// workspace that opened this subscription.
        /// </summary>
        private readonly Guid _requestId;
        private readonly int _workspaceId;

        public SubscribeMedicalRecordConnectionHandler(
            Guid requestId,
            int workspaceId,
            ISchedulerProvider schedulerProvider,
            IClinicalSystemService clinicalSystemService,
            IPrincipalSystemSyncService principalSystemSyncService,
            IAttachmentService attachmentService,
            IApplicationContextProvider applicationContextProvider)
        {
            _requestId = requestId;
            _workspaceId = workspaceId;
            _schedulerProvider = schedulerProvider;
            _clinicalSystemService = clinicalSystemService;
            _principalSystemSyncService = principalSystemSyncService;
            _attachmentService = attachmentService;
            _applicationContextProvider = applicationContextProvider;
        }

        public IObservable<NativeToWebMessage> GetObservableMessages()
            => _clinicalSystemService.GetObservableProviderConnection()
                .CombineLatest(
                    _principalSystemSyncService.GetObservablePrincipalUserChangedWithoutValvirelLogout(),
                    (connectionChange, userChange) => (connectionChange, userChange))
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(x => NativeToWebMessage.CreateSuccess(
                    WebToNativeMessageType.SubscribeMedicalRecordConnection,
                    _requestId,
                    _workspaceId,
                    subscribeMedicalRecordConnection: _CreateMedicalRecordConnectionResponse(x)));

        /// <summary>
        /// The response is built fresh on each emission, so ShouldPreLoadAttachments and the
        /// application context's machine id are read at that moment rather than once at
        /// subscription.
        /// </summary>
        private MedicalRecordConnectionResponse _CreateMedicalRecordConnectionResponse((ProviderConnectionChange connectionChange, (bool attachmentSupportChanged, LoggedInUserContext loggedInUserContext) userChange) x)
        {
            var connectionType = x.connectionChange.IsConnected ? ConnectionType.Connected : ConnectionType.Disconnected;
            // If the native principal system type does not cast, GetValueOrDefault yields the
            // outbound enum's zero value instead of failing. The supported patient search type
            // below falls back the same way.
            var principalSystemType = x.connectionChange.PrincipalSystemType.TryCastEnumDirect<PrincipalSystemType>().GetValueOrDefault();
            var capabilities = new Capabilities(
                x.connectionChange.AttachFromRecordFeatureState.TryCastEnumDirect<AttachmentFeatureState>() ?? AttachmentFeatureState.Unknown,
                _attachmentService.ShouldPreLoadAttachments(),
                x.connectionChange.CanSaveAttachmentToRecord,
                x.connectionChange.SupportedPatientSearchType.TryCastEnumDirect<SupportedPatientSearchType>().GetValueOrDefault());
            // A null logged-in user context is passed on as null details instead of being mapped.
            var loggedInUsersDetails = x.userChange.loggedInUserContext == null
                ? null
                : LoggedInUsersDetails.MapToDto(x.userChange.loggedInUserContext);
            var medicalRecordConnectionResponse = new MedicalRecordConnectionResponse(
                connectionType,
                principalSystemType,
                x.connectionChange.UserMedicalRecordRole,
                capabilities,
                x.userChange.attachmentSupportChanged,
                loggedInUsersDetails,
                _applicationContextProvider.GetContext().MachineId);
            return medicalRecordConnectionResponse;
        }

        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribeMedicalRecordConnection;
    }
}
