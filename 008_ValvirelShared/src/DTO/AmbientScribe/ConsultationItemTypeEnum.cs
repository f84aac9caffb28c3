/*
 * Consultation item kinds, serialised by member name. JsonStringEnumConverter ignores
 * EnumDescription, so Result appears in JSON as "Result" even though its label is
 * "Investigations".
 */
namespace valviRel.Shared.DTO.AmbientScribe;

using Valvirel.Library.Extensions;
using System.Text.Json.Serialization;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ConsultationItemTypeEnum
{
    None,
    Problem,
    History,
    Examination,
    Comment,
    Additional,

    [EnumDescription("Family History")]
    FamilyHistory,

    Allergy,

    [EnumDescription("Investigations")]
    Result,
    Document,
    Social,

    [EnumDescription("Test Request")]
    TestRequest,

    [EnumDescription("Follow Up")]
    FollowUp,
    Medication,
    Procedure
}
