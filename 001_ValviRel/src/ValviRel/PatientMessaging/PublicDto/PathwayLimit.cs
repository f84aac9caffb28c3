/*
 * Holds remaining pathways and a per-unit-time pathway cap with its unit, each of which may be
 * null.
 */
using valviRel.Shared.Constants;

namespace Valvirel.PatientMessaging.PublicDto
{
    public class PathwayLimit
    {
        /// <summary>
        /// Builds a new instance on every read, with all three values left null.
        /// </summary>
        public static PathwayLimit NoLimits => new PathwayLimit();
        public int? RemainingPathways { get; set; }
        public int? PathwayLimitPerUnitTime { get; set; }
        public UnitofTime? PathwayUnit { get; set; }
    }
}
