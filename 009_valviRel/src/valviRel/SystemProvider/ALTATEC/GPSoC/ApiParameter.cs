/*
 * Pairs a value with its parameter kind for API calls; instances come only from the static
 * factories, since the constructor is private.
 */
using System.Diagnostics.CodeAnalysis;

namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    public class ApiParameter
    {
        public enum ParameterType
        {
            /// <summary>
            /// None is not produced by any factory here.
            /// </summary>
            None,
            NHSNumber,
            SearchTerm,
            WriteToRecordXml,
            DocumentId
        }

        public ParameterType Type { get; }

        public string Value { get; }

        public static ApiParameter NhsNumber(string nhsNumber) => new(ParameterType.NHSNumber, nhsNumber);

        public static ApiParameter SearchTerm(string searchTerm) => new(ParameterType.SearchTerm, searchTerm);

        public static ApiParameter WriteToRecordXml(string recordXml) => new(ParameterType.WriteToRecordXml, recordXml);

        /// <summary>
        /// Only document ids are upper-cased, so "ab12" is stored as "AB12"; the other factories
        /// keep their text unchanged.
        /// </summary>
        public static ApiParameter DocumentId(string id) => new(ParameterType.DocumentId, id.ToUpper());

        private ApiParameter(ParameterType type, string value)
        {
            Type = type;
            Value = value;
        }
    }
}
