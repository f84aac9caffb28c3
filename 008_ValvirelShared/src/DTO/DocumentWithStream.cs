/*
 * Bundles a content stream with its content type, file name, workspace id and user id.
 */
using System.IO;

namespace valviRel.Shared.DTO
{
    public record DocumentWithStream(Stream Content, string ContentType, string FileName, int WorkspaceId, int UserId);
}
