/*
 * Turns a get-current-patient transaction into a GetCurrentPatientResult that carries one outcome
 * category and, on full success, the NHS number and an organisation code. GetCurrentPatient sends
 * the request with an empty national code and username. It maps known failure kinds onto result
 * categories and otherwise logs the raw XML and reports an unknown failure. On success it reads
 * the first Type, Value and q1:id elements of the response document, requiring the type to be NHS
 * and the value to be non-blank.
 */
using Valvirel.Library.Extensions;
using valviRel.Shared.Xml.Altatec;
using valviRel.SystemProvider.ALTATEC.GPSoC;


namespace valviRel.SystemProvider.GPSoC.TransactionEntry
{
    /// <summary>
    /// NHSNumber and NationalCode stay null for results built by FromType; only FromAllKnown fills
    /// them. NationalCode can still be null there when the q1:id uri is missing or blank.
    /// </summary>
    public class GetCurrentPatientResult
    {
        /// <summary>
        /// GetCurrentPatient's mapping produces both the Failed and the Responded values;
        /// RespondedAllKnown is the only one paired with an NHS number.
        /// </summary>
        public enum Type
        {
            None,
            FailedPracticeAccessDenied,
            FailedUserAccessDenied,
            FailedInvalidUsername,
            FailedUnsupportedNationalCode,
            FailedServerError,
            FailedNoXml,
            FailedNonNHSType,
            FailedUnknown,

            RespondedMultipleInstances,
            RespondedNoSelectedPatient,
            RespondedUnknownNHSNumber,
            RespondedEmptyNHSNumber,
            RespondedAllKnown
        }

        public static GetCurrentPatientResult FromType(Type type) =>
            new GetCurrentPatientResult(type);

        public static GetCurrentPatientResult FromAllKnown(string nhsNumber, string nationalCode) =>
            new GetCurrentPatientResult(Type.RespondedAllKnown, nhsNumber, nationalCode);

        private GetCurrentPatientResult(Type resultType, string nhsNumber = null, string nationalCode = null)
        {
            ResultType = resultType;
            NHSNumber = nhsNumber;
            NationalCode = nationalCode;
        }

        public Type ResultType { get; }

        public string NHSNumber { get; }
        public string NationalCode { get; }
    }

    public static class EntryTransactionImExtensions
    {
        public static GetCurrentPatientResult GetCurrentPatient(
            this IEntryTransactionIm entryTransactionIm,
            IAltatecGPSoCLogger logger)
        {
            // Empty strings are enough because EntryTransactionIm's local path ignores the
            // national code and username for this API type.
            var result = entryTransactionIm.Send(
                string.Empty,
                string.Empty,
                ApiType.GetCurrentPatientId);

            // The raw XML is captured before branching so that each log call below can include it.
            var xmlForLogging = result.GetRawXmlForLogging();

            if (!result.Success)
            {
                var failType = result.GetFailType();
                // A null fail type skips the switch and falls through to the unknown-failure log.
                if (failType != null)
                {
                    switch (failType.Value)
                    {
                        // These six kinds only break out of the switch, so they end as
                        // FailedUnknown below.
                        case AltatecGPSoCWebCallResult.FailType.None: break;
                        case AltatecGPSoCWebCallResult.FailType.ListPractitionersFailedPracticeAccessDenied: break;
                        case AltatecGPSoCWebCallResult.FailType.ListPractitionersFailedUserAccessDenied: break;
                        case AltatecGPSoCWebCallResult.FailType.ListPractitionersFailedInvalidUsername: break;
                        case AltatecGPSoCWebCallResult.FailType.ListPractitionersFailedUnsupportedNationalCode: break;
                        case AltatecGPSoCWebCallResult.FailType.FailedServerError: break;
                        // Multiple-instance and no-selected-patient failures are reported as
                        // Responded categories, and so are the matching EnsureGpSystemConnection
                        // kinds further down.
                        case AltatecGPSoCWebCallResult.FailType.FailedGetCurrentPatientMultipleInstances:
                            return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.RespondedMultipleInstances);
                        case AltatecGPSoCWebCallResult.FailType.FailedGetCurrentPatientNoSelectedPatient:
                            return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.RespondedNoSelectedPatient);
                        case AltatecGPSoCWebCallResult.FailType.FailedPracticeAccessDenied: 
                            return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.FailedPracticeAccessDenied);
                        case AltatecGPSoCWebCallResult.FailType.FailedUserAccessDenied: 
                            return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.FailedUserAccessDenied);
                        case AltatecGPSoCWebCallResult.FailType.FailedEmptyUsername: 
                        case AltatecGPSoCWebCallResult.FailType.FailedInvalidUsername: 
                            return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.FailedInvalidUsername);
                        case AltatecGPSoCWebCallResult.FailType.FailedUnsupportedNationalCode: return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.FailedUnsupportedNationalCode);
                        case AltatecGPSoCWebCallResult.FailType.FailedNoXml: return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.FailedNoXml);
                        // Web call failures and XML parse failures both become FailedServerError.
                        case AltatecGPSoCWebCallResult.FailType.FailedWebCall: 
                        case AltatecGPSoCWebCallResult.FailType.FailedParseXml: return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.FailedServerError);
                        case AltatecGPSoCWebCallResult.FailType.FailedEnsureGpSystemConnectionMultiplePatientsMatching: 
                            return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.RespondedMultipleInstances);
                        case AltatecGPSoCWebCallResult.FailType.FailedEnsureGpSystemConnectionNoCurrentPatient: 
                            return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.RespondedNoSelectedPatient);
                        // A wrong patient or a missing XPath keyword is reported as an unknown NHS
                        // number rather than as a failure.
                        case AltatecGPSoCWebCallResult.FailType.FailedEnsureGpSystemConnectionWrongPatient:
                        case AltatecGPSoCWebCallResult.FailType.FailedEnsureGpSystemConnectionMissingXPathKeyword: 
                            return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.RespondedUnknownNHSNumber);
                    }
                }

                // This is reached for a null fail type, for any case that breaks, or for a fail
                // value the switch does not list.
                logger.LogOnce("GetCurrentPatient: Unexpected failure: {xml}", xmlForLogging);
                return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.FailedUnknown);
            }

            // Document may be null even on success. Then the Type lookup yields null, the NHS
            // check fails, and FailedNonNHSType is returned without logging.
            var idTypeXmlNodes = result.Document?.GetElementsByTagName("Type");
            var idTypeXmlNode = idTypeXmlNodes != null && idTypeXmlNodes.Count > 0 ? idTypeXmlNodes[0] : null;
            var currentPatientIDType = idTypeXmlNode?.InnerText;
            // The comparison is exact and ordinal, so text such as "nhs" or " NHS" fails it.
            if (currentPatientIDType != "NHS")
            {
                if (result.Document != null)
                {
                    logger.LogOnce("GetCurrentPatient: Unexpected Current Patient Type: {idType} {xml}", currentPatientIDType, xmlForLogging);
                }
                return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.FailedNonNHSType);
            }

            // Document is non-null here, because a null one already failed the NHS check above.
            var nhsNumberXml = result.Document.GetElementsByTagName("Value");
            var nhsNumber = nhsNumberXml.Count > 0 ? nhsNumberXml[0].InnerText : null;

            if (nhsNumber.IsNullEmptyOrWhiteSpace())
            {
                logger.LogOnce("GetCurrentPatient: empty NHSNumber: {xml}", xmlForLogging);
                return GetCurrentPatientResult.FromType(GetCurrentPatientResult.Type.RespondedEmptyNHSNumber);
            }

            // Only the first q1:id element is read, and its uri attribute has the ods urn prefix
            // removed. For example, "urn:nhs-uk:identity:ods:A12345" gives "A12345". A missing
            // element, attribute or value leaves null.
            var nacs = _SanitiseNacs(result.Document
                .GetElementsByTagName("q1:id")[0]
                ?.Attributes?["uri"]
                ?.Value?.Replace("urn:nhs-uk:identity:ods:", ""));

            return GetCurrentPatientResult.FromAllKnown(nhsNumber, nacs);
        }

        /// <summary>
        /// Empty or whitespace-only codes become null so callers see a single absent value; any
        /// other text is returned unchanged and untrimmed.
        /// </summary>
        private static string _SanitiseNacs(string rawNacs)
        {
            if(rawNacs.IsNullEmptyOrWhiteSpace()) return null;
            
            return rawNacs;
        }
    }
}
