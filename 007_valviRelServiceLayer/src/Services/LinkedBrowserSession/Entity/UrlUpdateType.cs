/*
 * Which part of a unified inbox URL changes: conversation id or group.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Entity
{
    public enum UrlUpdateType
    {
        ConversationId,
        ConversationGroup
    }
}
