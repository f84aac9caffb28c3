/*
 * Display wrapper for each VisionRegion enum value, built once into _all so every lookup returns
 * the same shared instance, and ToString shows the value's description.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.Shared
{
    public class VisionRegionDisplay
    {
        public static ImmutableArray<VisionRegionDisplay> GetInstancesFor(IEnumerable<VisionRegion>? visionRegions)
        {
            // A null input gives an empty array; regions missing from _all yield null and are
            // filtered out, and duplicate inputs repeat the same instance.
            return visionRegions?
                .Select(x => _all.TryGet(x)!)
                .FilterNotNullImmutableArray() ?? ImmutableArray<VisionRegionDisplay>.Empty;
        }

        public static VisionRegionDisplay? GetInstanceFor(VisionRegion type)
        {
            return _all.TryGet(type);
        }

        private static readonly ImmutableDictionary<VisionRegion, VisionRegionDisplay> _all = EnumExtensions.GetValues<VisionRegion>().ToImmutableDictionary(x => x, x => new VisionRegionDisplay(x));

        private VisionRegionDisplay(VisionRegion region)
        {
            Region = region;
        }

        public VisionRegion Region { get; }

        public override string ToString()
        {
            return Region.GetDescription();
        }
    }
}
