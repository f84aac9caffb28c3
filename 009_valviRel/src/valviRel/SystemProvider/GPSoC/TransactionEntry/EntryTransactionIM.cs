/*
 * Sends a GPSoC transaction and returns a TransactionResult, routing on the API type. A
 * get-current-patient request goes to a local host call signed by the credentials provider. Every
 * other type becomes a SOAP call made through the credentials provider. Both paths run inside
 * PerformSafe wrappers, and a null outcome from the outer one is replaced by
 * TransactionResult.Failed before the result is logged verbosely.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.SystemProvider.ALTATEC.GPSoC;
using Serilog.Events;

namespace valviRel.SystemProvider.GPSoC.TransactionEntry
{
    public class EntryTransactionIm : IEntryTransactionIm
    {
        private readonly ILocalAltatecGPSoCService _gpsocService;
        private readonly IAltatecGPSoCCredentialsProvider _gpsocCredentialsProvider;
        
        public EntryTransactionIm(
            ILocalAltatecGPSoCService gpsocService,
            IAltatecGPSoCCredentialsProvider credentialsProvider)
        {
            _gpsocService = gpsocService;
            _gpsocCredentialsProvider = credentialsProvider;
        }

        public TransactionResult Send(string nationalCode, string userLogonName, ApiType type, params ApiParameter[] parameters)
        {
            // nationalCode, userLogonName and parameters are ignored for GetCurrentPatientId; only
            // the web call uses them.
            var result = PerformSafe.Perform(() => type == ApiType.GetCurrentPatientId ? _PerformLocalCall() : _PerformWebCall(nationalCode, userLogonName, type, parameters), "EntryTransactionIM Send", LogEventLevel.Error) ?? TransactionResult.Failed;
            result.LogResultVerbose();
            return result;
        }

        private TransactionResult _PerformLocalCall() =>
            PerformSafe.PerformNoLog(() =>
            {
                // The signing method is passed as a method group rather than invoked here, so
                // CallLocalHost receives it along with the call.
                var result = _gpsocService.CallLocalHost(_gpsocCredentialsProvider.SignGetCurrentPatientRequest);

                return TransactionResult.FromRawXml(result.statusCode, result.responseXml, true);
            }, TransactionResult.Failed);

        /// <summary>
        /// The params array is copied into an immutable array before it is handed to the
        /// credentials provider.
        /// </summary>
        private TransactionResult _PerformWebCall(string nationalCode, string userLogonName, ApiType type, ApiParameter[] parameters) =>
            _gpsocCredentialsProvider.GetSoapResponse(nationalCode, userLogonName, type, parameters.ToImmutableArray());
    }
}
