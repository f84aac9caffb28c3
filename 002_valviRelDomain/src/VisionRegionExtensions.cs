namespace valviRel.Domain
{
    public static class VisionRegionExtensions
    {
        /// <summary>
        /// NotSet maps to null. Any other value gives its lower-case enum name, for example a
        /// member named North becomes "north".
        /// </summary>
        public static string ToStringForApi(this VisionRegion region)
            => region == VisionRegion.NotSet ? null : region.ToString().ToLower();
    }
}
