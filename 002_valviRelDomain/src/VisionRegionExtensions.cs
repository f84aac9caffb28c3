namespace valviRel.Domain
{
    public static class VisionRegionExtensions
    {
        /// <summary>
        /// None maps to null. Any other value gives its lower-case enum name, for example a
        /// member named Wales becomes "wales".
        /// </summary>
        public static string ToStringForApi(this VisionRegion region)
            => region == VisionRegion.None ? null : region.ToString().ToLower();
    }
}
