/*
 * Two statuses that the string converter writes as "failed" and "completed". Because failed is 0,
 * an unset status reads as failed.
 */
using System.Text.Json.Serialization;

namespace valviRel.Shared.DTO.AmbientScribe;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AmbientScribeStatus
{
    failed,
    completed
}
