/*
 * Models a patient's external identifiers: PatientExternalIdentity wraps an immutable array of
 * PatientExternalId, each pairing an IdType with a string value. Identifiers come either from
 * typed factories, which store composite ids as two parts joined by a comma, or from DTOs, where
 * only supported types convert and the rest fail with a logged warning. TrySanitiseValueForType
 * later normalises a stored value for its type, re-running the composite factories so the result
 * has the factory's comma-joined form. Failures come back as WrappedResult, except that a blank
 * value given to Create and an unknown enum value throw.
 */
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.Shared.Classes
{
    // Client-facing immutable type, constrained to valid types
    public partial class PatientExternalIdentity : IPatientExternalIdentity
    {
        public static PatientExternalIdentity CreateNhsNumberOnly(string nhsNumber) => Create(PatientExternalId.CreateNhsNumber(nhsNumber));

        /// <summary>
        /// The first id is a separate parameter, so this overload yields at least one entry, with
        /// id placed ahead of ids.
        /// </summary>
        public static PatientExternalIdentity Create(PatientExternalId id, params PatientExternalId[] ids) =>
            new PatientExternalIdentity(
                new[] { id }.Concat(ids).ToImmutableArray()
            );

        /// <summary>
        /// Reuses the other identity's ExternalIds array as is, without the emptiness check that
        /// the ImmutableArray overload makes.
        /// </summary>
        public static PatientExternalIdentity Create(IPatientExternalIdentity other) => new PatientExternalIdentity(other.ExternalIds);

        /// <summary>
        /// IsDefaultOrEmpty covers both an uninitialised array and one with no elements, so either
        /// becomes a failed result instead of an identity with no ids.
        /// </summary>
        public static WrappedResult<PatientExternalIdentity> Create(ImmutableArray<PatientExternalId> ids) =>
            ids.IsDefaultOrEmpty
                ? WrappedResult.Fail<PatientExternalIdentity>("No Patient External Ids.")
                : WrappedResult.Create<PatientExternalIdentity>(new PatientExternalIdentity(ids));

        /// <summary>
        /// A null DTO passes null on to the overload that takes the id list, which decides how null
        /// is handled.
        /// </summary>
        public static WrappedResult<PatientExternalIdentity> CreateFromDto(PatientExternalIdentityDto externalIdentityDto) => CreateFromDto(externalIdentityDto?.PatientExternalIds);

        private PatientExternalIdentity(ImmutableArray<PatientExternalId> ids) => Ids = ids;

        /// <summary>
        /// The explicit interface member returns Ids, so ExternalIds and Ids give the same array.
        /// </summary>
        ImmutableArray<PatientExternalId> IPatientExternalIdentity.ExternalIds => Ids;

        public ImmutableArray<PatientExternalId> Ids { get; }
    }

    // Client-facing immutable type, constrained to valid types
    // !!! IMPORTANT !!! IDs are serialised with their names in DTOs, so MUST be explicitly set to keep backwards compatibility
    public class PatientExternalId
    {
        public static PatientExternalId Create(IdType type, string value)
        {
            // Rejects a value when IsNullEmptyOrWhiteSpace is true and names the type in the
            // exception message; an accepted value is stored untrimmed.
            if (value.IsNullEmptyOrWhiteSpace())
            {
                throw new System.ArgumentOutOfRangeException(nameof(value), value, $"Identifier of type {type} is required.");
            }

            return new PatientExternalId(type, value);
        }

        public static PatientExternalId CreateNhsNumber(string nhsNumber) => Create(IdType.NhsNumber, nhsNumber);
        public static PatientExternalId CreateChiNumber(string chiNumber) => Create(IdType.ChiNumber, chiNumber);

        /// <summary>
        /// Joined with a comma: CreateAltatec(123, 4567) gives "123,4567".
        /// </summary>
        public static PatientExternalId CreateAltatec(int altatecPracticeCdbNumber, int altatecPatientNumber)
        {
            var idString = $"{altatecPracticeCdbNumber},{altatecPatientNumber}";
            return new PatientExternalId(IdType.Altatec, idString);
        }

        public static PatientExternalId CreateVision(string visionPracticeId, int visionPatientNumber)
        {
            // Same comma-joined form as CreateAltatec: CreateVision("P1", 42) gives "P1,42".
            var idString = $"{visionPracticeId},{visionPatientNumber}";
            return new PatientExternalId(IdType.Vision, idString);
        }

        public static PatientExternalId CreateSystmOne(string practiceNationalCode, string practicePseudoNumber)
        {
            // ("A1", "B2") gives "A1,B2".
            var idString = practiceNationalCode + "," + practicePseudoNumber;
            return new PatientExternalId(IdType.SystmOne, idString);
        }

        public static PatientExternalId CreateHospital(string nationalCode, string hospitalNumber)
        {
            // Only the hospital number is trimmed and upper-cased: CreateHospital("X1", " ab7 ")
            // gives "X1,AB7", while the national code is kept as passed.
            var idString = nationalCode + "," + hospitalNumber.Trim().ToUpper();
            return new PatientExternalId(IdType.Hospital, idString);
        }

        public static PatientExternalId CreateIntegrationApp(string value)
        {
            // Goes straight to the constructor, so unlike Create it does not reject a blank value.
            return new PatientExternalId(IdType.IntegrationApp, value);
        }

        public static PatientExternalId CreateUnmatchedNhsNumber(string invalidNhsNumber) => Create(IdType.UnmatchedNhsNumber, invalidNhsNumber);

        public static WrappedResult<PatientExternalId> CreateFromDto(PatientExternalIdDto externalIdDto)
        {
            // Reads externalIdDto.Value directly, so a null DTO throws here; a blank Value is
            // logged and returned as a failure before the type is looked at.
            if (externalIdDto.Value.IsNullEmptyOrWhiteSpace())
            {
                Log.Warning("Failed to deserialise Patient External ID DTO - unset Value");
                return WrappedResult.Fail<PatientExternalId>("Unset Value");
            }

            var typeValue = externalIdDto.Type;

            switch (typeValue)
            {
                case PatientExternalIdDto.IdType.NhsNumber:
                case PatientExternalIdDto.IdType.Altatec:
                case PatientExternalIdDto.IdType.SystmOne:
                case PatientExternalIdDto.IdType.Vision:
                case PatientExternalIdDto.IdType.Hospital:
                case PatientExternalIdDto.IdType.ChiNumber:
                case PatientExternalIdDto.IdType.UnmatchedNhsNumber:
                case PatientExternalIdDto.IdType.IntegrationApp:
                    // The eight supported DTO types convert to IdType through CastEnumDirect and
                    // keep the DTO's Value as given, without the per-type normalisation of
                    // TrySanitiseValueForType.
                    return WrappedResult.Create<PatientExternalId>(new PatientExternalId(typeValue.CastEnumDirect<IdType>(), externalIdDto.Value));
                case PatientExternalIdDto.IdType.None:
                case PatientExternalIdDto.IdType.Dummy:
                    Log.Warning("Failed to deserialise Patient External ID DTO - unsupported type: {type}", typeValue);
                    return WrappedResult.Fail<PatientExternalId>($"Cannot handle type {typeValue}");
                // A value outside the listed DTO types throws instead of returning a failed
                // result.
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private PatientExternalId(IdType type, string value)
        {
            Type = type;
            Value = value;
        }

        // !!! IMPORTANT !!! IDs are serialised with their names in DTOs, so MUST be explicitly set to keep backwards compatibility

        public enum IdType
        {
            None = 0, // don't use this
            NhsNumber = 1,
            Altatec = 2,
            Vision = 3,
            SystmOne = 4,
            Hospital = 5,
            ChiNumber = 6,
            UnmatchedNhsNumber = 7,
            IntegrationApp = 8
        }

        public IdType Type { get; }
        public string Value { get; }

        public (bool wasSuccess, string validatedValue) TrySanitiseValueForType()
        {
            // Upper-cases the value for every type except IntegrationApp, whose case is kept; a
            // Hospital value "x1,ab7" is handled as "X1,AB7".
            var idValueString = Type == IdType.IntegrationApp ? Value : Value.ToUpper();

            // Shared failure result, (false, null).
            var defaultFail = (false, default(string));

            switch (Type)
            {
                case IdType.NhsNumber:
                    return idValueString.TryValidateNhsNumber();
                case IdType.ChiNumber:
                    return idValueString.TryValidateChiNumber();
                case IdType.Altatec:
                {
                    // Re-creating through CreateAltatec yields the same comma-joined form the factory
                    // produces.
                    var altatecComponents = idValueString.SplitToAltatecComponents();
                    if (!altatecComponents.HasValue)
                    {
                        return defaultFail;
                    }

                    var (cdb, patientNumber) = altatecComponents.Value;
                    return (true, CreateAltatec(cdb, patientNumber).Value);
                }
                case IdType.SystmOne:
                {
                    var systmOneComponents = idValueString.SplitToSystmOneComponents();
                    if (!systmOneComponents.HasValue)
                    {
                        return defaultFail;
                    }

                    var (nationalCode, pseudoNumber) = systmOneComponents.Value;
                    return (true, CreateSystmOne(nationalCode, pseudoNumber).Value);
                }
                case IdType.Vision:
                    {
                        var visionComponents = idValueString.SplitToVisionComponents();
                        if (!visionComponents.HasValue)
                        {
                            return defaultFail;
                        }

                        var (visionPracticeId, patientNumber) = visionComponents.Value;
                        return (true, CreateVision(visionPracticeId, patientNumber).Value);
                    }
                case IdType.Hospital:
                {
                    var hospitalComponents = idValueString.SplitToHospitalComponents();
                    if (!hospitalComponents.HasValue)
                    {
                        return defaultFail;
                    }

                    var (nationalCode, hospitalNumber) = hospitalComponents.Value;
                    // Rebuilding through CreateHospital trims and upper-cases the hospital number
                    // part once more.
                    return (true, CreateHospital(nationalCode, hospitalNumber).Value);
                }
                // Validated the same way as NhsNumber.
                case IdType.UnmatchedNhsNumber:
                    return idValueString.TryValidateNhsNumber();
                case IdType.IntegrationApp:
                    return (true, idValueString);
                case IdType.None:
                default:
                    // None, and any value outside the enum, is logged as an error and reported as
                    // a failure rather than thrown.
                    Log.Error("Attempt to Sanitise unexpected type {type}", Type);
                    return defaultFail;
            }
        }
    }
}
