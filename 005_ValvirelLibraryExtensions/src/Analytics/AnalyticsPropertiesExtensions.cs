/*
 * Adds the user's chosen healthcare role and a conversation's id and type as contextless
 * properties, so these keys are never prefixed by a context.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public static class AnalyticsPropertiesExtensions
    {
        public static AnalyticsProperties AddUserSelectedClinicianRole(
            this AnalyticsProperties currentProperties, string userSelectedHealthcareRole) =>
            currentProperties.AddContextlessProperty("userSelectedHealthcareRole",
                userSelectedHealthcareRole);

        /// <summary>
        /// A null identity returns the same instance unchanged. A non-null identity adds both keys
        /// even when Id or Type is null, as with ConversationIdentity.Empty().
        /// </summary>
        public static AnalyticsProperties AddConversationIdentity(
            this AnalyticsProperties currentProperties, ConversationIdentity conversationIdentity) =>
            conversationIdentity == null
                ? currentProperties
                : currentProperties
                    .AddContextlessProperty("conversationId", conversationIdentity.Id)
                    .AddContextlessProperty("conversationType", conversationIdentity.Type);
    }
}
