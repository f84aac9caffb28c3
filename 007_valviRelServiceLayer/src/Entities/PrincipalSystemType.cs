/*
 * Clinical or host system kinds; Altatec is displayed as "ALTATEC Web".
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public enum PrincipalSystemType
    {
        Unknown,
        [EnumDescription("ALTATEC Web")]
        Altatec,
        SystmOne,
        Vision,
        Server,
        Autocomplete
    }
}
