/*
 * Wraps each LocationType value in one shared display object, built once in a static dictionary,
 * and shows it through the value's description.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.Shared
{
    public class LocationTypeDisplay
    {
        private static readonly ImmutableDictionary<LocationType, LocationTypeDisplay> _all = EnumExtensions
            .GetValues<LocationType>().ToImmutableDictionary(x => x, x => new LocationTypeDisplay(x));

        public static ImmutableArray<LocationTypeDisplay> GetInstancesFor(IEnumerable<LocationType> locationTypes)
        {
            // A null sequence gives an empty array; otherwise each type is looked up with TryGet
            // and the results pass through FilterNotNullImmutableArray.
            return (locationTypes == null
                ? ImmutableArray<LocationTypeDisplay>.Empty
                : locationTypes.Select(x => _all.TryGet(x)).FilterNotNullImmutableArray());
        }

        public static LocationTypeDisplay GetInstanceFor(LocationType type) => _all.TryGet(type);

        /// <summary>
        /// Private, so instances come only from the shared dictionary and each type maps to one
        /// object.
        /// </summary>
        private LocationTypeDisplay(LocationType type)
        {
            Type = type;
        }

        public LocationType Type { get; }

        public override string ToString() => Type.GetDescription();
    }
}
