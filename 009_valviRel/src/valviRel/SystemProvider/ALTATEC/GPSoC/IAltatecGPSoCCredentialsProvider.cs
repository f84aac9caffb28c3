using System.Collections.Immutable;

namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    /// <summary>
    /// GPSoC connection details, request signatures and the SOAP calls proxied through the server.
    /// </summary>
    public interface IAltatecGPSoCCredentialsProvider
    {
        string GetCertificateName();

        (string Url, string CompanyId)? GetGPSoCDetails();

        (string SecurityToken, string Signature)? SignGetCurrentPatientRequest(string digest);

        TransactionResult GetSoapResponse(string nationalCode, string userLogonName, ApiType type, ImmutableArray<ApiParameter> parameters);
    }
}
