using System;
using System.Collections.Immutable;

namespace valviRel.Shared.DTO
{
    /// <summary>
    /// A null Counts means no counts were supplied, which is distinct from an empty array.
    /// </summary>
    public class FeatureUsageRemaining
    {
        /// <summary>
        /// Organisation id that the counts are for
        /// </summary>
        public int? OrganisationId { get; set; }

        /// <summary>
        /// The counts of remaining uses per unlimited feature
        /// </summary>
        public ImmutableArray<FeatureUsageRemainingCount>? Counts { get; set; }

        /// <summary>
        /// The time period that the remaining uses are for
        /// </summary>
        public UsagePeriod UsagePeriod { get; set; }
    }
    
    public class FeatureUsageRemainingCount
    {
        /// <summary>
        /// The unlimited feature that is being checked. See <see cref="FeatureNames"/>
        /// </summary>
        public string UnlimitedFeatureName { get; set; }

        /// <summary>
        /// The number of remaining uses for the feature.
        /// Null indicates that the feature is not using unlimited quota.
        /// </summary>
        public int? RemainingUses { get; set; }
    }

    /// <summary>
    /// From and To are not checked against each other here. When either is absent from the payload
    /// it keeps DateTimeOffset.MinValue.
    /// </summary>
    public class UsagePeriod
    {
        public DateTimeOffset From { get; set; }
        public DateTimeOffset To { get; set; }
    }
}
