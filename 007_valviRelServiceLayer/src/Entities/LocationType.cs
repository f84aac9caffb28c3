/*
 * Deployment regions, with EnglandAndNI displayed as "England & NI".
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public enum LocationType
    {
        None,
        Development,
        [EnumDescription("England & NI")]
        EnglandAndNI,
        Wales,
        Jersey
    }
}
