/*
 * Query parameter names, plus the fixed value for the source parameter, used when building unified
 * inbox URLs.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity
{
    public static class UnifiedInboxUrlConstants
    {
        public const string ConversationIdQueryParam = "conversationId";
        public const string SourceQueryParam = "source";
        public const string SourceQueryParamValue = "native";
        public const string DesktopVersion = "desktopVersion";
    }
}
