/*
 * Measurement units whose JSON form comes from UnitsJsonConverter, not the string enum converter
 * the other scribe enums use; None is 0, the default.
 */
namespace valviRel.Shared.DTO.AmbientScribe;

using valviRel.Shared.DTO.AmbientScribe;
using System.Text.Json;
using System.Text.Json.Serialization;

[JsonConverter(typeof(UnitsJsonConverter))]
public enum UnitEnum
{
    None,
    Days,
    Months,
    Years,
    Celsius,
    Kilograms,
    Metres,
    Centimetres,
    BloodPressure,
    Percent,
    BeatsPerMinute,
    BreathsPerMinute,
    RespirationsPerMinute,
    PerMinute,
    Seconds,
    LitresPerMinute
}
