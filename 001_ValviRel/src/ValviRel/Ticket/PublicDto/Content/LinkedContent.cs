/*
 * Refers to other content by a required type string and id.
 */
namespace Valvirel.Ticket.PublicDto.Content;

public record LinkedContent
{
    public required string Type { get; init; }

    public required string Id { get; init; }

    /// <summary>
    /// Defaults to an empty string when it is omitted, but may still be set to null explicitly.
    /// </summary>
    public string? Description { get; init; } = string.Empty;
}
