using System;
using System.Threading.Tasks;
using Altatec.TransactionIM.Client.Common.Broadcast;
using Altatec.TransactionIM.Client.Common.Requests;
using Altatec.TransactionIM.Client.Common.Responses;

namespace valviRel.SystemProvider.GPSoC.Helpers;

/// <summary>
/// Requests to the ALTATEC transaction service over the pipe, each answered by its response or a
/// failure, and the notifications the service broadcasts.
/// </summary>
public interface IPipeMessageHandler : IDisposable
{
    Task<SendRequestResult<TransactionIMKeyResponse>> SendKeyRequest(TransactionIMKeyRequest request);
    Task<SendRequestResult<TransactionIMResponse>> SendSubscriptionRequest(TransactionIMSubscriptionRequest request);
    Task<SendRequestResult<TransactionIMResponse>> SendSwapPatientRequest(TransactionIMProcessRequest request);
    Task<SendRequestResult<TransactionIMResponse>> SendUnsubscribeRequest(TransactionIMProcessRequest request);
    IObservable<Notification> NotificationReceived { get; }
    void Reset();
}
