using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Constants;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// A feature switch as the app settings hold it: which feature, and whether it is on.
    /// </summary>
    public class Feature
    {
        public Feature(FeatureName featureName, bool isEnabled)
        {
            FeatureName = featureName;
            IsEnabled = isEnabled;
        }

        public FeatureName FeatureName { get; }
        public bool IsEnabled { get; }
    }

    public static class Features
    {
        /// <summary>
        /// Every feature switch there is (None is no feature), in the enum's order.
        /// </summary>
        public static ImmutableArray<FeatureName> All { get; } =
            ((FeatureName[])System.Enum.GetValues(typeof(FeatureName))).Where(x => x != FeatureName.None).ToImmutableArray();

        /// <summary>
        /// Matches the enum name or one of its alternative names, ignoring case; null when none
        /// matches.
        /// </summary>
        public static FeatureName? FromString(string name)
        {
            if (name == null)
                return null;
            foreach (FeatureName feature in System.Enum.GetValues(typeof(FeatureName)))
            {
                if (feature.GetNameAndAlternativeNames().Any(n => string.Equals(n, name, System.StringComparison.OrdinalIgnoreCase)))
                    return feature;
            }
            return null;
        }

        /// <summary>
        /// Null for a name no feature has. A missing enabled flag takes the feature's default.
        /// </summary>
        public static Feature LoadFromName(string name, bool? isEnabled) =>
            FromString(name) is FeatureName featureName ? new Feature(featureName, isEnabled ?? featureName.IsDefaultOn()) : null;

        /// <summary>
        /// Drops nulls and keeps the first entry for each feature.
        /// </summary>
        public static ImmutableArray<Feature> DistinctFeatureSetSafe(this IEnumerable<Feature> features) =>
            (features ?? Enumerable.Empty<Feature>())
                .Where(x => x != null)
                .GroupBy(x => x.FeatureName)
                .Select(x => x.First())
                .ToImmutableArray();

    }
}
