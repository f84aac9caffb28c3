/*
 * Top-level response holding the grouped Florey templates; Groups stays null when it is never set.
 */
using System.Collections.Immutable;

namespace Valvirel.PatientMessaging.PublicDto;

public class FloreyTemplatesResponse
{
    public ImmutableArray<FloreyMessageGroup>? Groups { get; set; }
}
