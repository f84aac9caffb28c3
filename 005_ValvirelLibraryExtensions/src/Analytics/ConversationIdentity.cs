/*
 * An immutable id-and-type pair that AddConversationIdentity turns into contextless
 * "conversationId" and "conversationType" properties.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class ConversationIdentity
    {
        public static ConversationIdentity Create(string id, string type) => new ConversationIdentity(id, type);
        /// <summary>
        /// Both values are null; AddConversationIdentity still adds both keys for it, with null
        /// values.
        /// </summary>
        public static ConversationIdentity Empty() => new ConversationIdentity(null, null);

        private ConversationIdentity(string id, string type)
        {
            Id = id;
            Type = type;
        }

        public string Id { get; }
        public string Type { get; }
    }
}
