/*
 * Feedback record in which every field is nullable, so a partial entry can be stored.
 */
using System;
using System.Text.Json.Nodes;

namespace valviRel.Portal.PublicDto;

public class FeedbackData
{
    public string? ProcessKey { get; set; }
    public string? User { get; set; }
    public string? Text { get; set; }
    public FeedbackType? FeedbackType { get; set; }
    public DateTimeOffset? Time { get; set; }
    public int? OrganisationId { get; set; }
}
