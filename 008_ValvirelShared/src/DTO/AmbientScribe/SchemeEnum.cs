/*
 * Code schemes serialised by member name exactly as cased, for example "SNOMED"; None is 0.
 */
using System.Text.Json.Serialization;

namespace valviRel.Shared.DTO.AmbientScribe;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum SchemeEnum
{
    None,
    READV2,
    SNOMED,
    ALTATEC,
    OTHER,
    CTV3,
    MULTILEX,
    DMD
}
