/*
 * Regions with explicit numeric values from 0 to 17, so each member's number stays fixed even if
 * members are reordered.
 */
namespace valviRel.Domain
{
    public enum VisionRegion
    {
        None = 0, England = 1, NI = 2, Wales = 3, AyrshireArran = 4, Borders = 5, DumfriesGalloway = 6, Fife = 7, ForthValley = 8, Glasgow = 9, Grampian = 10, Highland = 11, Lanarkshire = 12, Lothian = 13, Orkney = 14, Shetland = 15, Tayside = 16, WesternIsles = 17
    }
}
