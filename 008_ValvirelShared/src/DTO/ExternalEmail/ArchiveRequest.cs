/*
 * Carries outgoing and incoming message ids to archive; Required rejects a null list, but an empty
 * array still passes.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Shared.DTO.ExternalEmail;

public class ArchiveRequest
{
    [Required]
    public ImmutableArray<string>? OutgoingMessageIds { get; set; }

    [Required]
    public ImmutableArray<string>? IncomingMessageIds { get; set; }
}
