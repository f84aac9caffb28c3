/*
 * Logs whether two demographics results for the same patient agree. It records only the names of
 * differing fields and the lengths of their values, never the values themselves.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;
using Serilog.Events;

namespace valviRel.SystemProvider.ALTATEC
{
    public static class AltatecIntegrationComparer
    {
        public static void LogDemographicsComparison(PatientIdentity patientIdentifier,SystemProviderResult<IPatientDemographics> result1, SystemProviderResult<IPatientDemographics> result2, string name1, string name2, LogEventLevel logLevelOnSame)
        {
            // Fields are compared only when both results succeeded; otherwise the difference list
            // is empty.
            var success = result1.Success && result2.Success;
            var diff = success
                ? new[]
                {
                    Compare("Title", fnMap: x => x?.PatientName?.Title ),
                    Compare("FirstNames", fnMap: x => x?.PatientName?.FirstNames),
                    Compare("Surname", fnMap: x => x?.PatientName?.Surname),
                    Compare("DateOfBirth", fnMap: x => x?.DateOfBirth?.ToString()),
                    Compare("Gender", fnMap: x => x?.Gender.ToString()),
                    Compare("MobileNumber", fnMap: x => x?.Contact?.MobileTelephone),
                    Compare("HomeNumber", fnMap: x => x?.Contact?.HomeTelephone),
                    Compare("WorkNumber", fnMap: x => x?.Contact?.WorkTelephone),
                    Compare("Email", fnMap: x => x?.Contact?.Email),
                    Compare("Address", fnMap: x => x?.Contact?.Address)
                }.FilterNotNullImmutableList()
                : ImmutableList<string>.Empty;

            // The caller's level is used only for a successful match with no differences. Any
            // failure or difference is logged at Information.
            var level = success && diff.IsEmpty ? logLevelOnSame : LogEventLevel.Information;

            // Identifier types are sorted so that the same patient gives the same list in every
            // entry.
            var ids = patientIdentifier
                .Identifers
                .Select(x => x.Type)
                .OrderBySafe()
                .ToImmutableList();
            // The doubled braces survive interpolation as single braces, so idTypes, success1,
            // success2 and differences become named log properties.
            Log.Write(level, $"{name1} vs {name2}: Demographics Comparison: {{idTypes}} {{success1}} {{success2}} {{differences}}", ids, result1.Success, result2.Success, diff);

            string Compare(string property, Func<IPatientDemographics, string> fnMap)
            {
                var val1 = fnMap(result1.Result);
                var val2 = fnMap(result2.Result);
                // Equals treats two nulls as equal, so a field missing on both sides is not
                // reported.
                if (Equals(val1, val2)) return null;

                // For example, first names "Jo" and "John" give "FirstNames [2:4]".
                return $"{property} [{vs(val1)}:{vs(val2)}]";
            }
        }

        /// <summary>
        /// Returns the length as text, or "null" for a missing value.
        /// </summary>
        internal static string vs(string val) => val?.Length.ToString() ?? "null";
    }
}
