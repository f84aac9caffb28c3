using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    public enum ResponseDataType
    {
        None,
        Success,
        FailedPublicKey,
        FailedMissingCertificate,
        FailedUserLogonRequest,
        FailedUserLogonReceive
    }

    /// <summary>
    /// The GPSoC transaction service on this machine: the session set up with it, the patient swap
    /// and the changes it broadcasts.
    /// </summary>
    public interface IStandardTransactionIm
    {
        IObservable<Unit> GetObservablePatientChanges();
        IObservable<Unit> GetObservableAltatecClosed();
        Task<(ResponseDataType type, string failMsg, ResponseData data)> InitialiseAndGetUsername();
        Task<bool> SwapPatient(string nationalCode, ResponseData data, string nhsNumber);
    }
}
