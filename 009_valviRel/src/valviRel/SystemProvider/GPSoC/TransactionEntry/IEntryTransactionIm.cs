using valviRel.SystemProvider.ALTATEC.GPSoC;

namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    /// <summary>
    /// Sends one GPSoC transaction: GetCurrentPatientId to the local listener, the rest through the
    /// server.
    /// </summary>
    public interface IEntryTransactionIm
    {
        TransactionResult Send(string nationalCode, string username, ApiType command, params ApiParameter[] commands);
    }
}
