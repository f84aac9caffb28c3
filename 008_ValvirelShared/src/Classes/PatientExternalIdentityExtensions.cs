/*
 * Reads, validates and rebuilds patient external identifiers that are stored as strings, many of
 * them packed as two comma-separated parts. Most getters take the first external ID of one type
 * through _TryGetByType and pass its value to a matching split method. The split methods return
 * null when the text is blank, does not have exactly two parts, or has a part that fails its
 * check. The Combine methods write the same comma-joined form. NHS and CHI validation strip
 * whitespace first and return a success flag with the cleaned number.
 */
using Valvirel.Library.Extensions;
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using valviRel.Shared.Patient;
using valviRel.Shared.DTO;
using Serilog;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Extension methods on IPatientExternalIdentity to derive the various types of ID we've got on file.
    /// </summary>
    public static class PatientExternalIdentityExtensions
    {
        /// <summary>
        /// Returns (true, cleaned number) only when the whitespace-free text passes
        /// NhsNumberHelper.IsValidNhsNumberStructure; input rejected by IsNullEmptyOrWhiteSpace
        /// gives (false, null) before any cleaning.
        /// </summary>
        public static (bool, string) TryValidateNhsNumber(this string value)
        {
            if (value.IsNullEmptyOrWhiteSpace())
            {
                return (false, null);
            }

            string nhsNumber = value.RemoveAllWhitespace();

            //Lots of patients have text/spaces in their nhs numbers due to poor imports
            return NhsNumberHelper.IsValidNhsNumberStructure(nhsNumber)
                ? (true, nhsNumber)
                : (false, null);
        }

        public static (bool, string) TryValidateChiNumber(this string value)
        {
            var (validatedChi, chiString) = TryValidateNhsNumber(value);
            // The && short-circuit keeps Substring from running on the null string of a failed NHS
            // check. The first six digits must also form a real ddMMyy date, so "3102901234" is
            // rejected because day 31 of month 02 does not parse, even if the NHS structure check
            // accepts it.
            var isValid = validatedChi && DateTime.TryParseExact(chiString.Substring(0, 6), "ddMMyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
            return isValid ? (true, chiString) : (false, null);
        }

        /// <summary>
        /// Uses only the first Altatec entry, and returns null both when there is none and when its
        /// value is not in "practiceId,patientId" form.
        /// </summary>
        public static (int practiceId, int patientId)? GetAltatec(this PatientExternalIdentity identity)
        {
            var id = identity.TryGetByType(PatientExternalId.IdType.Altatec);
            if (id == null)
            {
                return null;
            }

            return SplitToAltatecComponents(id.Value);
        }

        public static (int practiceId, int patientId)? SplitToAltatecComponents(this string value)
        {
            if (value.IsNullEmptyOrWhiteSpace())
            {
                return null;
            }

            var comps = value.Split(',');

            // Exactly one comma is required: "12,345" gives (12, 345), while "12,345,6" and
            // "12345" give null. Both parts must then be accepted by TryParseInt.
            if (comps.Length != 2)
            {
                return null;
            }

            var practiceId = comps[0].TryParseInt();
            var patientId = comps[1].TryParseInt();

            if (!practiceId.HasValue || !patientId.HasValue)
            {
                return null;
            }

            return (practiceId.Value, patientId.Value);
        }

        public static (string practiceId, int patientId)? GetVision(this IPatientExternalIdentity identity)
        {
            var id = _TryGetByType(identity, PatientExternalId.IdType.Vision);

            if (id == null)
            {
                return null;
            }

            return SplitToVisionComponents(id.Value);
        }

        /// <summary>
        /// Same "practice,patient" layout as ALTATEC, but the practice code stays a string. Only the
        /// patient part must parse as an int.
        /// </summary>
        public static (string practiceId, int patientId)? SplitToVisionComponents(this string value)
        {
            if (value.IsNullEmptyOrWhiteSpace())
            {
                return null;
            }

            var comps = value.Split(',');

            if (comps.Length != 2)
            {
                return null;
            }

            var practiceCode = comps[0];
            var patientId = comps[1].TryParseInt();

            // Only the practice code is checked for emptiness, so ",42" is rejected while "ABC,42"
            // gives ("ABC", 42).
            if (practiceCode.IsNullOrEmpty()
                || !patientId.HasValue)
            {
                return null;
            }

            return (practiceCode, patientId.Value);
        }

        public static (string practiceName, string organisationId)? GetSystmOne(this PatientExternalIdentity identity)
        {
            var id = _TryGetByType(identity, PatientExternalId.IdType.SystmOne);

            if (id == null)
            {
                return null;
            }

            return SplitToSystmOneComponents(id.Value);
        }

        /// <summary>
        /// Tuple element names are not part of the type, so the helper's (organisationCode,
        /// patientHospitalId) result converts directly to (practiceName, organisationId); the same
        /// holds for the other wrappers around _SplitToTwoStringTuple.
        /// </summary>
        public static (string practiceName, string organisationId)? SplitToSystmOneComponents(this string value) =>
            _SplitToTwoStringTuple(value);

        /// <summary>
        /// A hospital ID with packed organisation request code first, then ID.
        /// E.g. "01G,1234567890".
        /// </summary>
        public static (string organisationCode, string patientHospitalId)? SplitToHospitalComponents(this string value) =>
            _SplitToTwoStringTuple(value);

        public static string GetNhsNumber(this IPatientExternalIdentity identity)
        {
            var id = _TryGetByType(identity, PatientExternalId.IdType.NhsNumber);

            return id == null
                ? null
                : id.Value;
        }

        public static string GetChiNumber(this IPatientExternalIdentity identity)
        {
            var id = _TryGetByType(identity, PatientExternalId.IdType.ChiNumber);

            return id == null ? null : id.Value;
        }

        /// <summary>
        /// Only Hospital entries that split into two non-empty parts count, and the organisation
        /// code must equal nationalCode exactly (ordinal, case-sensitive). With values "01G,111"
        /// and "02H,222" and nationalCode "02H", the result is "222"; with no match it is null.
        /// </summary>
        public static string GetHospitalNumber(this IPatientExternalIdentity identity, string nationalCode)
        {
            return identity
                .ExternalIds
                .Where(pid => pid.Type == PatientExternalId.IdType.Hospital)
                .Select(pid => SplitToHospitalComponents(pid.Value))
                .WhereNotNull()
                .Where(pair => pair.organisationCode == nationalCode)
                .Select(x => x.patientHospitalId)
                .FirstOrDefault();
        }

        public static string GetUnmatchedNhsNumber(this IPatientExternalIdentity identity)
        {
            var id = _TryGetByType(identity, PatientExternalId.IdType.UnmatchedNhsNumber);

            return id == null
                ? null
                : id.Value;
        }

        public static ImmutableArray<string> GetHospitalNumbersWithFilter(this IPatientExternalIdentity identity, string nationalCode, Func<PatientExternalId, bool> filter)
        {
            // The filter sees the raw PatientExternalId before its value is split.
            // AsImmutableArray wraps the newly built array without copying it, and nothing else
            // holds that array. No match yields an empty array.
            return ImmutableCollectionsMarshal.AsImmutableArray(
                identity.ExternalIds
                    .Where(pid => pid.Type == PatientExternalId.IdType.Hospital)
                    .Where(filter)
                    .Select(pid => SplitToHospitalComponents(pid.Value))
                    .WhereNotNull()
                    .Where(pair => pair.organisationCode == nationalCode)
                    .Select(x => x.patientHospitalId)
                    .ToArray());
        }

        public static bool IsHospitalNumberWithPrefix(this PatientExternalId pid, string prefix)
        {
            if (pid.Type == PatientExternalId.IdType.Hospital)
            {
                // The prefix is tested against the hospital ID part only, followed by an
                // underscore. "01G,ABC_42" with prefix "ABC" is true, "01G,ABC42" is false, and a
                // value that fails to split makes the comparison false.
                return pid.Type == PatientExternalId.IdType.Hospital && SplitToHospitalComponents(pid.Value)?.patientHospitalId.StartsWith(prefix + "_") == true;
            }

            return false;
        }

        /// <summary>
        /// Builds the "code,number" text that SplitToNationalCodeAndNhsNumber takes apart. A comma
        /// or an empty string in either argument makes that split return null.
        /// </summary>
        public static string CombineToOrganisationCodeNationalNumber(string nationalCode, string nhsNumber)
        {
            return nationalCode + "," + nhsNumber;
        }

        /// <summary>
        /// workspaceId 5 and "1234567890" give "5,1234567890"; SplitToOrganisationIdAndNhsNumber
        /// returns both parts as strings, so the workspace ID comes back as "5".
        /// </summary>
        public static string CombineToWorkspaceIdNationalNumber(int workspaceId, string nhsNumber)
        {
            return $"{workspaceId},{nhsNumber}";
        }

        /// <summary>
        /// A portal nhs number with unique org code split packed first in {code},{nhsNum} form.
        /// E.g. "Y1243242,1234567890".
        /// </summary>
        public static (string organisationCode, string nhsNumber)? SplitToNationalCodeAndNhsNumber(string value) =>
            _SplitToTwoStringTuple(value);

        public static (string organisationCode, string nhsNumber)? SplitToOrganisationIdAndNhsNumber(string value) =>
            _SplitToTwoStringTuple(value);

        /// <summary>
        /// Returns null for blank input, for anything other than exactly one comma, or for an empty
        /// side, so "01G," and ",123" both give null. The parts are not trimmed.
        /// </summary>
        private static (string organisationCode, string patientHospitalId)? _SplitToTwoStringTuple(string value)
        {
            if (value.IsNullEmptyOrWhiteSpace())
            {
                return null;
            }

            var comps = value.Split(',');
            if (comps.Length != 2)
            {
                return null;
            }

            var lhs = comps[0];
            var rhs = comps[1];
            if (lhs.IsNullOrEmpty() || rhs.IsNullOrEmpty())
            {
                return null;
            }

            return (lhs, rhs);
        }

        /// <summary>
        /// Returns null when no entry of the type exists. When several entries share the type, only
        /// the first is ever returned.
        /// </summary>
        public static PatientExternalId TryGetByType(this IPatientExternalIdentity identity, PatientExternalId.IdType type)
        {
            return _TryGetByType(identity, type);
        }

        private static PatientExternalId _TryGetByType(IPatientExternalIdentity identity, PatientExternalId.IdType type)
        {
            return identity.ExternalIds.FirstOrDefault(x => x.Type == type);
        }
    }
}
