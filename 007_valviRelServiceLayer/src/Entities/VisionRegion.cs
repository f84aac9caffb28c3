/*
 * Vision clinical system regions: England, Northern Ireland, Wales and Scottish health board
 * areas. Members with multi-word names carry EnumDescription display text such as "Ayrshire &
 * Arran". Single-word members have no description.
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public enum VisionRegion
    {
        /// <summary>
        /// None is 0, the default when no region is set.
        /// </summary>
        None,
        England,
        [EnumDescription("Northern Ireland")]
        NI,
        Wales,
        [EnumDescription("Ayrshire & Arran")]
        AyrshireArran,
        Borders,
        [EnumDescription("Dumfries & Galloway")]
        DumfriesGalloway,
        Fife,
        [EnumDescription("Forth Valley")]
        ForthValley,
        Glasgow,
        Grampian,
        Highland,
        Lanarkshire,
        Lothian,
        Orkney,
        Shetland,
        Tayside,
        [EnumDescription("Western Isles")]
        WesternIsles
    }
}
