using System;
using System.Net;

namespace valviRel.SystemProvider.GPSoC.TransactionEntry
{
    /// <summary>
    /// The GPSoC listener on this machine, which answers the signed GetCurrentPatientId request.
    /// </summary>
    public interface ILocalAltatecGPSoCService
    {
        (HttpStatusCode statusCode, string responseXml) CallLocalHost(Func<string, (string publicToken, string signedData)?> fnGetSignatures);
    }
}
