/*
 * Works like the compose-message handler, but for notes. Note values from ObservableNoteContent
 * are moved to the thread pool scheduler and nulls are dropped. Each remaining text and title pair
 * becomes a SubscribeComposeNoteContent success reply, and ClearNoteContent then clears the stored
 * note. The NativeToWebMessageFactory built in the constructor fixes the request and workspace
 * ids.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Subscribe
{
    public class SubscribeComposeNoteContentHandler : IRequestHandler
    {
        private const WebToNativeMessageType _webToNativeMessageType = WebToNativeMessageType.SubscribeComposeNoteContent;

        public SubscribeComposeNoteContentHandler(Guid requestId, 
            int workspaceId,
            ISchedulerProvider schedulerProvider, 
            IComposeContentService composeMessageContentService)
        {
            _nativeToWebMessageFactory = new NativeToWebMessageFactory(_webToNativeMessageType, requestId, workspaceId);
            _schedulerProvider = schedulerProvider;
            _composeMessageContentService = composeMessageContentService;
        }
        
        /// <summary>
        /// The stream carries a nullable tuple, so the null check must come before .Value; without
        /// it a null would throw inside Select. The clear in Do follows each mapped note and never
        /// runs for a filtered-out null.
        /// </summary>
        public IObservable<NativeToWebMessage> GetObservableMessages() => 
            _composeMessageContentService
                .ObservableNoteContent()
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Where(x => x != null)
                .Select(x => _MapToNative(x.Value))
                .Do(_ => _composeMessageContentService.ClearNoteContent());
        
        /// <summary>
        /// Item1 is the note text and Item2 is the note title.
        /// </summary>
        private NativeToWebMessage _MapToNative((string, string) note) => 
            _nativeToWebMessageFactory.CreateSuccessMessage(
                subscribeComposeNoteContent: new SubscribeComposeNoteContentResponse(
                    noteContent: note.Item1,
                    noteTitle: note.Item2));

        /// <summary>
        /// Matches the constant given to the factory, so the handler and its replies report the
        /// same type.
        /// </summary>
        public WebToNativeMessageType MessageType => WebToNativeMessageType.SubscribeComposeNoteContent;

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly NativeToWebMessageFactory _nativeToWebMessageFactory;
        private readonly IComposeContentService _composeMessageContentService;
    }
}
