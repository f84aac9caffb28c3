/*
 * Converts UnitEnum values to and from unit symbol strings in JSON. Read looks the string up in a
 * case-insensitive table. Write uses a reverse table built from the same entries, so both
 * directions stay in step. A string or value with no entry throws JsonException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace valviRel.Shared.DTO.AmbientScribe
{
    public class UnitsJsonConverter : JsonConverter<UnitEnum>
    {
        /// <summary>
        /// Keys ignore case, so "KG" reads as Kilograms. Adding a key that differs only by case,
        /// such as "M" beside "m", would throw when the type initialises.
        /// </summary>
        private static readonly Dictionary<string, UnitEnum> _fromString =
			new Dictionary<string, UnitEnum>(System.StringComparer.OrdinalIgnoreCase)
			{
				{ "%", UnitEnum.Percent },
				{ "mmHg", UnitEnum.BloodPressure },
				{ "", UnitEnum.None },
				{ "days", UnitEnum.Days },
				{ "months", UnitEnum.Months },
				{ "years", UnitEnum.Years },
				{ "C", UnitEnum.Celsius },
				{ "bpm", UnitEnum.BeatsPerMinute },
				{ "breaths/min", UnitEnum.BreathsPerMinute },
				{ "resp/min", UnitEnum.RespirationsPerMinute },
				{ "/minute", UnitEnum.PerMinute },
				{ "kg", UnitEnum.Kilograms },
				{ "m", UnitEnum.Metres },
				{ "cm", UnitEnum.Centimetres },
				{ "seconds", UnitEnum.Seconds },
				{ "L/min", UnitEnum.LitresPerMinute },
            };

        /// <summary>
        /// Two symbols for one unit would make ToDictionary throw. None writes back as an empty
        /// string.
        /// </summary>
        private static readonly Dictionary<UnitEnum, string> _toString =
            _fromString.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);

        public override UnitEnum Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            var unitStr = reader.GetString();
            // A JSON null gives null here and is rejected rather than read as None.
            if (unitStr is null || !_fromString.TryGetValue(unitStr, out var unitValue))
            {
                throw new JsonException($"Unknown unit symbol: '{unitStr}'");
            }
            return unitValue;
        }

        public override void Write(Utf8JsonWriter writer, UnitEnum value, JsonSerializerOptions options)
        {
            if (!_toString.TryGetValue(value, out var unitStr))
            {
                throw new JsonException($"No string mapping found for unit: '{value}'");
            }
            writer.WriteStringValue(unitStr);
        }
    }
}
