/*
 * Groups Florey message templates under one heading, and Create fills both properties in one call.
 */
using System.Collections.Immutable;

namespace Valvirel.PatientMessaging.PublicDto;

public class FloreyMessageGroup
{
    public ImmutableArray<FloreyMessageTemplate>? MessageTemplates { get; set; }

    public string? Heading { get; set; }
    /// <summary>
    /// Lifts the non-nullable array into the nullable property, so groups built through this
    /// factory always have MessageTemplates set.
    /// </summary>
    public static FloreyMessageGroup Create(ImmutableArray<FloreyMessageTemplate> messageTemplates, string heading)
    {
        return new FloreyMessageGroup
        {
            MessageTemplates = messageTemplates, Heading = heading
        };
    }
}
