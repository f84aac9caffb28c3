/*
 * Replies to a request whose type no other handler covers with one error message. The lambda
 * passed to ObservableHelpers.CreateSingle with the thread pool scheduler logs a warning and then
 * builds that message.
 */
using System;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers
{
    public class RequestNotSupportedHandler : IRequestHandler
    {
        public RequestNotSupportedHandler(Guid requestId, int workspaceId, string webToNativeMessageType, IDesktopSchedulerProvider schedulerProvider)
        {
            _requestId = requestId;
            _workspaceId = workspaceId;
            _webToNativeMessageType = webToNativeMessageType;
            _schedulerProvider = schedulerProvider;
        }

        /// <summary>
        /// The reply carries the caller's request id and workspace id and is tagged
        /// UnknownRequestType with ErrorType.InvalidInput. It appends the raw type string, so the
        /// type "foo" gives "Request type not currently supported foo".
        /// </summary>
        public IObservable<NativeToWebMessage> GetObservableMessages() => 
            ObservableHelpers.CreateSingle(_schedulerProvider.ThreadPool, () =>
        {
            Log.Warning("Request type not currently supported {RequestType}", _webToNativeMessageType);
            return NativeToWebMessage.CreateError(type: WebToNativeMessageType.UnknownRequestType,
                requestId: _requestId, workspaceId: _workspaceId, errorType: ErrorType.InvalidInput,
                "Request type not currently supported " + _webToNativeMessageType);
        });

        /// <summary>
        /// Reports UnknownRequestType whatever raw type string was received.
        /// </summary>
        public WebToNativeMessageType MessageType => WebToNativeMessageType.UnknownRequestType;
        
        private readonly Guid _requestId;
        private readonly int _workspaceId;
        private readonly string _webToNativeMessageType;
        private readonly IDesktopSchedulerProvider _schedulerProvider;
    }
}
