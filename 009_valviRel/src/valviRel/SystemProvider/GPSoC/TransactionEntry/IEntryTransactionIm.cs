using valviRel.SystemProvider.ALTATEC.GPSoC;

namespace valviRel.SystemProvider.GPSoC.TransactionEntry
{
    /// <summary>
    /// Sends one GPSoC transaction: GetCurrentPatientId to the local listener, the rest through the
    /// server.
    /// </summary>
    public interface IEntryTransactionIm
    {
        TransactionResult Send(string nationalCode, string userLogonName, ApiType type, params ApiParameter[] parameters);
    }
}
