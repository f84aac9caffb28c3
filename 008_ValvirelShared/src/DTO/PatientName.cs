/*
 * Holds one structured patient name: its use, plus lists of prefixes, given names and family
 * names.
 */
using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace valviRel.Shared.DTO;

public class PatientName
{
    public PatientNameUse Use { get; set; }

    /// <summary>
    /// For example: Mr or Mrs
    /// </summary>
    public ImmutableArray<string>? Prefix { get; set; }

    public ImmutableArray<string>? Given { get; set; }

    public ImmutableArray<string>? Family { get; set; }

    /// <summary>
    /// Wraps each non-nullable array into the nullable properties. A default array therefore
    /// becomes a non-null value, not null, so Required-style null checks would pass it.
    /// </summary>
    public static PatientName Create(PatientNameUse use, ImmutableArray<string> prefix, ImmutableArray<string> given, ImmutableArray<string> family) =>
        new()
        {
            Use = use,
            Prefix = prefix,
            Given = given,
            Family = family
        };
}
