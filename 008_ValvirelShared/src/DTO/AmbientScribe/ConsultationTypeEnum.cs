/*
 * Consultation modes, serialised by name; Unknown is 0, the default.
 */
namespace valviRel.Shared.DTO.AmbientScribe;

using System.Text.Json.Serialization;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ConsultationTypeEnum
{
    Unknown,
    FaceToFace,
    Telephone
}
