/*
 * Summarises self-book availability as a number of weeks, telephone and face-to-face slot-type
 * maps for the default organisation, and a dictionary pairing cross-organisation ODS codes with
 * names.
 */
using valviRel.Shared.Classes;
using Valvirel.Library.Extensions;
using System.Collections.Immutable;

namespace valviRel.Appointment.PublicDto;

public class SelfBookAvailability
{
    /// <summary>
    /// Builds a new instance on every read, so changing one copy never changes a later one.
    /// </summary>
    public static SelfBookAvailability Empty => new()
    {
        WeeksAvailable = 0,
        DefaultOrgSlotTypesAvailability = new(),
    };

    public int WeeksAvailable { get; set; }
    public SlotTypesAvailability DefaultOrgSlotTypesAvailability { get; set; } = new();
    public ImmutableDictionary<string, string> CrossOrgAvailableOdsAndNames { get; set; } = ImmutableDictionary<string, string>.Empty;

    /// <summary>
    /// Merges both channels into one map. ToImmutableSortedDictionary throws on a repeated key, so
    /// DistinctByField must remove repeats first. For example, Telephone {Routine: 3} and
    /// FaceToFace {Routine: 5, Nurse: 2} give Routine twice before the distinct step.
    /// </summary>
    [Legacy("To be removed after all desktop clients are up to date with cross-org booking", DateMadeLegacy = "28/11/2023", UsedByClientsUpToVersion = "TBD")]
    public ImmutableSortedDictionary<string, int> SlotTypesWithAvailabilityCount => DefaultOrgSlotTypesAvailability.Telephone.Concat(DefaultOrgSlotTypesAvailability.FaceToFace)
        .OrderByDescending(x => x.Value)
        .DistinctByField(x => x.Key)
        .OrderBy(x => x.Key.ToUpper()) // Order by the un-transformed name, excluding case
        .ToImmutableSortedDictionary();
}

/// <summary>
/// Maps slot-type names to int values for each channel; both maps start empty rather than null.
/// </summary>
public class SlotTypesAvailability
{
    public ImmutableSortedDictionary<string, int> Telephone { get; set; } = ImmutableSortedDictionary<string, int>.Empty;
    public ImmutableSortedDictionary<string, int> FaceToFace { get; set; } = ImmutableSortedDictionary<string, int>.Empty;
}
