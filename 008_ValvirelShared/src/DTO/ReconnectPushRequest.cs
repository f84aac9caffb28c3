/*
 * Carries only a nullable workspace id for a reconnect push.
 */
namespace valviRel.Shared.DTO
{
    public class ReconnectPushRequest
    {
        public int? WorkspaceId { get; set; }
    }
}
