using System;
using Altatec.TransactionIM.Client.Common;
using Altatec.TransactionIM.Client.Common.Responses;

namespace valviRel.SystemProvider.GPSoC.Service
{
    public enum PipeClientSendResult
    {
        Success,
        FailedPipeDoesNotExist,
        FailedPipeBusy,
        FailedConnectingToPipe,
        FailedAltatecNotRunning,
        FailedUnknownException
    }

    /// <summary>
    /// The named pipe to the ALTATEC transaction service: messages go out one at a time, the
    /// answers come back on Messages.
    /// </summary>
    public interface IPipeClient
    {
        IObservable<string> Messages { get; }
        PipeClientSendResult SendMessage(string message, MessageType messageType);
        void Reset();
        void OnConnectionError(TransactionIMBaseResponse response);
    }

    public interface IPipeClientStateFactory
    {
        PipeClientState CreatePipeClientState();
    }

    /// <summary>The operating system handle of the pipe.</summary>
    public interface ISafeFileHandle : IDisposable
    {
        bool IsInvalid { get; }
    }
}
