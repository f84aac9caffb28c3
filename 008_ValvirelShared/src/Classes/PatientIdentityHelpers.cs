/*
 * Converts patient external identities between the shared model and DTOs, and maps DTO identifiers
 * onto typed patient identifier objects. PatientExternalIdentityDtoExtensions builds the DTO's ID
 * array through PatientExternalIdDto.CreateFromShared and maps the shared IdType enum onto the DTO
 * enum case by case. PatientIdentityMapper goes the other way: a per-type switch turns DTO entries
 * into IPatientIdentifer objects, reusing the split methods of PatientExternalIdentityExtensions
 * for packed values and returning null for entries it cannot map.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using Newtonsoft.Json.Linq;
using Serilog;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.Classes
{
    public static class PatientExternalIdentityDtoExtensions
    {
        public static PatientExternalIdentityDto ToDto(this IPatientExternalIdentity patient) =>
            patient.ToExternalIdentityDto();

        public static PatientExternalIdentityDto ToExternalIdentityDto(this IPatientExternalIdentity patient) =>
            new PatientExternalIdentityDto
            {
                PatientExternalIds = patient.ExternalIds
                    .ToImmutableArray(PatientExternalIdDto.CreateFromShared),
            };

        public static WrappedResult<PatientExternalIdentity> TryMapToShared(this PatientExternalIdentityDto externalIdentityDto) =>
            PatientExternalIdentity.CreateFromDto(externalIdentityDto);

        public static PatientExternalIdDto.IdType ToExternalDtoIdType(this PatientExternalId.IdType type)
        {
            switch (type)
            {
                case PatientExternalId.IdType.None:
                    return PatientExternalIdDto.IdType.None;
                case PatientExternalId.IdType.NhsNumber:
                    return PatientExternalIdDto.IdType.NhsNumber;
                case PatientExternalId.IdType.ChiNumber:
                    return PatientExternalIdDto.IdType.ChiNumber;
                case PatientExternalId.IdType.Altatec:
                    return PatientExternalIdDto.IdType.Altatec;
                case PatientExternalId.IdType.SystmOne:
                    return PatientExternalIdDto.IdType.SystmOne;
                case PatientExternalId.IdType.Vision:
                    return PatientExternalIdDto.IdType.Vision;
                case PatientExternalId.IdType.Hospital:
                    return PatientExternalIdDto.IdType.Hospital;
                case PatientExternalId.IdType.UnmatchedNhsNumber:
                    return PatientExternalIdDto.IdType.UnmatchedNhsNumber;
                case PatientExternalId.IdType.IntegrationApp:
                    return PatientExternalIdDto.IdType.IntegrationApp;

                default:
                    // Any IdType value without a case throws here instead of mapping to None, so
                    // every new enum member needs a matching case.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }

    public static class PatientIdentityMapper
    {
        public static PatientIdentity MapToPatientId(PatientExternalIdentityDto external)
        {
            var externalIds = external?.PatientExternalIds;
            // A null DTO, a null ID list or an empty one all return null rather than an empty
            // identity.
            if (externalIds == null || !externalIds.Value.Any())
            {
                return null;
            }

            // Entries that _TryMapIdToShared cannot map arrive as null elements in the array
            // passed to TryCreateFromSetIdentities.
            return PatientIdentity.TryCreateFromSetIdentities(
                externalIds
                    .Value
                    .ToArray(_TryMapIdToShared)
            );
        }

        private static IPatientIdentifer _TryMapIdToShared(PatientExternalIdDto id)
        {
            var idVal = id.Value;
            var type = id.Type;

            // Empty values are logged with their type and value and mapped to null before any
            // per-type parsing.
            if (idVal.IsNullOrEmpty())
            {
                Log.Error("Attempt to map ExternalId with empty value. Type: {type}, Value: {value}", type, idVal);
                return null;
            }

            switch (type)
            {
                // NHS and CHI values are passed through as stored, without the checks made by
                // TryValidateNhsNumber or TryValidateChiNumber.
                case PatientExternalIdDto.IdType.NhsNumber:
                    return new NhsNumber(idVal);

                case PatientExternalIdDto.IdType.ChiNumber:
                    return new ChiNumber(idVal);

                // A value such as "12,345" becomes AltatecId(12, 345); a malformed one yields null
                // here without any log entry.
                case PatientExternalIdDto.IdType.Altatec:
                    var altatecParts = PatientExternalIdentityExtensions.SplitToAltatecComponents(idVal);
                    if (!altatecParts.HasValue)
                    {
                        return null;
                    }

                    return new AltatecId(altatecParts.Value.practiceId, altatecParts.Value.patientId);

                case PatientExternalIdDto.IdType.SystmOne:
                    var s1Parts = PatientExternalIdentityExtensions.SplitToSystmOneComponents(idVal);
                    if (!s1Parts.HasValue)
                    {
                        return null;
                    }

                    return new SystmOnePseudoNumber(s1Parts.Value.practiceName, s1Parts.Value.organisationId);

                case PatientExternalIdDto.IdType.Vision:
                    var visParts = PatientExternalIdentityExtensions.SplitToVisionComponents(idVal);
                    // A null split result makes this whole comparison null, so malformed Vision
                    // values return null; a successful split always has a non-empty practice code.
                    if (visParts?.practiceId == null)
                    {
                        return null;
                    }

                    return new VisionId(visParts.Value.practiceId, visParts.Value.patientId);

                // Hospital and IntegrationApp exist as DTO types but have no identifier class
                // here, so they are logged and dropped.
                case PatientExternalIdDto.IdType.Hospital:
                case PatientExternalIdDto.IdType.IntegrationApp:
                    Log.Error("Attempt to map ExternalId type not currently supported by Desktop: {type}", type);
                    return null;

                default:
                    Log.Error("Attempt to map unexpected ExternalId type: {type}", type);
                    return null;
            }
        }
    }
}
