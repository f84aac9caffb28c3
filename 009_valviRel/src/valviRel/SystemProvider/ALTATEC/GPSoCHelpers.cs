/*
 * Validates a national code and user name against ALTATEC through an IEntryTransactionIm, and
 * turns a TransactionResult into a SystemProviderResult. ValidateNacsAndUsername sends a
 * ValidateServerPermissions request and passes the response to ProcessTransactionResponse. That
 * method maps access failures to message types, deserializes the XML payload and applies the
 * caller's mapping. IsNacsAndUsernameValid reduces the result to its Success flag.
 */
using Valvirel.Library.Extensions;
using valviRel.SystemProvider.ALTATEC.GPSoC;
using valviRel.Shared.Xml;
using valviRel.Shared.Xml.Altatec;


namespace valviRel.SystemProvider.ALTATEC
{
    public static class GPSoCHelpers
    {
        /// <summary>
        /// True only when the full validation, including the ALTATEC round trip, succeeds.
        /// </summary>
        public static bool IsNacsAndUsernameValid(this IEntryTransactionIm entryTransactionIm, string nacs, string username) =>
            entryTransactionIm.ValidateNacsAndUsername(nacs, username).Success;

        /// <summary>
        /// Validate the nacs code and username
        /// </summary>
        public static SystemProviderResult<Unit> ValidateNacsAndUsername(this IEntryTransactionIm entryTransactionIm,
            string nacs, string username)
        {
            // Empty input fails here without a call to ALTATEC, so a blank code or user name never
            // reaches the API.
            if (nacs.IsNullOrEmpty() || username.IsNullOrEmpty())
                return SystemProviderResult.Fail<Unit>(SystemProviderStateType.Error,
                    "Empty NationalCode or Username", Domain.MessageType.EMISAPIError);

            var response = entryTransactionIm.Send(nacs, username, ApiType.ValidateServerPermissions);

            // The mapping ignores the parsed payload and returns Unit, and a response with no XML
            // node also counts as success, so validation fails only on a failed call or on a
            // payload that does not deserialize.
            return ProcessTransactionResponse<Unit, PatientMatches>(response, 
                fnMapToResult: xml => Unit.Instance, 
                fnGetEmptyXmlValue: () => SystemProviderResult.Create(Unit.Instance));
        }

        public static SystemProviderResult<T> ProcessTransactionResponse<T, TXml>(this TransactionResult response, System.Func<TXml, T> fnMapToResult, System.Func<SystemProviderResult<T>> fnGetEmptyXmlValue) 
            where T : class
            where TXml : class
        {
            if (!response.Success)
            {
                // Only the two access-denied kinds get their own message types; every other
                // failure becomes the general API error.
                switch (response.Access)
                {
                    case AltatecGPSoCWebCallResult.AccessType.SystemAccessDenied:
                        return SystemProviderResult.Error<T>("Access denied to ALTATEC GPSoC Api", Domain.MessageType.AccessDeniedToAPI);
                    case AltatecGPSoCWebCallResult.AccessType.UserAccessDenied:
                        return SystemProviderResult.Error<T>("User Access denied to ALTATEC GPSoC Api", Domain.MessageType.UserAccessDeniedToAPI);
                    default:
                        return SystemProviderResult.Error<T>("ALTATEC GPSoC Api failed", Domain.MessageType.EMISAPIError);
                }
            }

            var xmlNode = response.TryGetXmlNodeFromPayload();

            // A successful response with no XML node is passed to the caller's fallback, which
            // decides between success and failure.
            if (xmlNode == null)
                return fnGetEmptyXmlValue();

            var xml = xmlNode.GetClassFromNode<TXml>("EMISGPSoC");
            var result =
                xml == null
                    ? default(T)
                    : fnMapToResult(xml);

            // Null comes from XML that did not deserialize or from a mapping that returned null;
            // with T as string the message reads "Could not parse System.String".
            if (result == null)
                return SystemProviderResult.Error<T>(
                    $"Could not parse {typeof(T)}",
                    Domain.MessageType.EMISAPIError);

            return SystemProviderResult.Create(result);
        }
    }
}
