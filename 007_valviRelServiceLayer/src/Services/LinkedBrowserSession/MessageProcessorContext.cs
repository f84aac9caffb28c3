using System.Collections.Immutable;
using System.Linq;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    /// <summary>
    /// Which web page a message processor serves (compose, HCP compose, inbox or directory), and
    /// so which messages it takes: every page takes the shared queries, subscriptions and
    /// mutations; the messages about a window (close, close attempt, open status, compose content)
    /// only its own window takes, and only the inbox forwards its unread items.
    /// </summary>
    public class MessageProcessorContext
    {
        private static readonly ImmutableHashSet<WebToNativeMessageType> _windowSpecific = ImmutableHashSet.Create(
            WebToNativeMessageType.MutateCloseWindow,
            WebToNativeMessageType.MutateCloseHcpWindow,
            WebToNativeMessageType.MutateForwardUnreadItems,
            WebToNativeMessageType.SubscribeWindowOpenStatus,
            WebToNativeMessageType.SubscribeWindowCloseAttempt,
            WebToNativeMessageType.SubscribeHcpWindowCloseAttempt,
            WebToNativeMessageType.SubscribeComposeMessageContent,
            WebToNativeMessageType.SubscribeComposeNoteContent,
            WebToNativeMessageType.SubscribePageNavigationRequest);

        private readonly ImmutableHashSet<WebToNativeMessageType> _supported;

        private MessageProcessorContext(string name, params WebToNativeMessageType[] windowMessages)
        {
            Name = name;
            _supported = System.Enum.GetValues(typeof(WebToNativeMessageType)).Cast<WebToNativeMessageType>()
                .Where(x => !_windowSpecific.Contains(x))
                .Concat(windowMessages)
                .ToImmutableHashSet();
        }

        public string Name { get; }

        public bool IsSupportedMessageType(WebToNativeMessageType messageType) => _supported.Contains(messageType);

        public static MessageProcessorContext CreateForCompose() => new MessageProcessorContext("Compose",
            WebToNativeMessageType.MutateCloseWindow,
            WebToNativeMessageType.SubscribeWindowOpenStatus,
            WebToNativeMessageType.SubscribeWindowCloseAttempt,
            WebToNativeMessageType.SubscribeComposeMessageContent,
            WebToNativeMessageType.SubscribeComposeNoteContent,
            WebToNativeMessageType.SubscribePageNavigationRequest);

        public static MessageProcessorContext CreateForHcpCompose() => new MessageProcessorContext("HcpCompose",
            WebToNativeMessageType.MutateCloseHcpWindow,
            WebToNativeMessageType.SubscribeHcpWindowCloseAttempt);

        public static MessageProcessorContext CreateForInbox() => new MessageProcessorContext("Inbox",
            WebToNativeMessageType.MutateForwardUnreadItems,
            WebToNativeMessageType.SubscribePageNavigationRequest);

        public static MessageProcessorContext CreateForDirectory() => new MessageProcessorContext("Directory");

        public override string ToString() => Name;
    }
}
