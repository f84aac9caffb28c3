/*
 * Matches requests sent over a pipe client to the responses that come back. Each incoming message
 * string is deserialized on the thread pool and routed by MessageType into one subject per
 * response kind; notifications go to their own stream. A send method listens on its response
 * subject and on the shared error subject before it sends, then waits up to five seconds for
 * whichever answers first. It packs the response, the error or the timeout flag into a
 * SendRequestResult. Dispose stops the message subscription and then disposes all subjects; Reset
 * passes straight to the pipe client.
 */
namespace valviRel.SystemProvider.GPSoC.Helpers;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.SystemProvider.GPSoC.Service;
using Altatec.TransactionIM.Client.Common;
using Altatec.TransactionIM.Client.Common.Broadcast;
using Altatec.TransactionIM.Client.Common.Requests;
using Altatec.TransactionIM.Client.Common.Responses;
using Serilog;
using IAltatecGPSoCLogger = valviRel.SystemProvider.ALTATEC.GPSoC.IAltatecGPSoCLogger;

public class PipeMessageHandler : IPipeMessageHandler
{
    private readonly IPipeClient _pipeclient;
    private readonly IAltatecGPSoCLogger _logger;
    private readonly IDisposable _dispose;
    /// <summary>
    /// How long _PerformListenOnSend waits after a successful send before it reports the request as
    /// timed out.
    /// </summary>
    private readonly TimeSpan _responseTimeoutMs = TimeSpan.FromSeconds(5);

    /// <summary>
    /// _MessageReceived publishes into these subjects, and the send methods listen on them.
    /// </summary>
    private readonly DisposeSafeSubject<TransactionIMKeyResponse> _keyResponseReceived = DisposeSafe.CreateSubject<TransactionIMKeyResponse>();
    private readonly DisposeSafeSubject<TransactionIMResponse> _subscribeResponseReceived = DisposeSafe.CreateSubject<TransactionIMResponse>();
    private readonly DisposeSafeSubject<TransactionIMResponse> _swapPatientResponseReceived = DisposeSafe.CreateSubject<TransactionIMResponse>();
    private readonly DisposeSafeSubject<Notification> _notificationReceived = DisposeSafe.CreateSubject<Notification>();
    private readonly DisposeSafeSubject<TransactionIMErrorResponse> _errorResponseReceived = DisposeSafe.CreateSubject<TransactionIMErrorResponse>();
    private readonly DisposeSafeSubject<TransactionIMResponse> _swapModuleResponseReceived = DisposeSafe.CreateSubject<TransactionIMResponse>();
    private readonly DisposeSafeSubject<TransactionIMResponse> _deleteResponseReceived = DisposeSafe.CreateSubject<TransactionIMResponse>();
    private readonly DisposeSafeSubject<TransactionIMResponse> _unsubscribeResponseReceived = DisposeSafe.CreateSubject<TransactionIMResponse>();

    public PipeMessageHandler(ISchedulerProvider schedulerProvider, IPipeClient pipeclient, IAltatecGPSoCLogger logger)
    {
        _pipeclient = pipeclient;
        _logger = logger;
        // Messages are handled on the thread pool, so a response can arrive on a different thread
        // from the sender. The subscription is kept so that Dispose can end it.
        var subMessages = pipeclient.Messages.ObserveOn(schedulerProvider.ThreadPool).Subscribe(_MessageReceived);

        _dispose = Disposable.Create(
            () =>
            {
                // The message subscription is stopped first, so no incoming message is published
                // into a subject that has already been disposed.
                subMessages.Dispose();
                _keyResponseReceived.Dispose();
                _subscribeResponseReceived.Dispose();
                _swapModuleResponseReceived.Dispose();
                _swapPatientResponseReceived.Dispose();
                _deleteResponseReceived.Dispose();
                _unsubscribeResponseReceived.Dispose();
                _notificationReceived.Dispose();
                _errorResponseReceived.Dispose();
            });
    }

    /// <summary>
    /// Each send method pairs its request with the subject its response is routed to. A response
    /// that comes back with a different MessageType never completes that wait.
    /// </summary>
    public Task<SendRequestResult<TransactionIMKeyResponse>> SendKeyRequest(TransactionIMKeyRequest request) =>
        _PerformListenOnSend(request, _keyResponseReceived);

    public Task<SendRequestResult<TransactionIMResponse>> SendSubscriptionRequest(TransactionIMSubscriptionRequest request) =>
        _PerformListenOnSend(request, _subscribeResponseReceived);

    public Task<SendRequestResult<TransactionIMResponse>> SendSwapPatientRequest(TransactionIMProcessRequest request) =>
        _PerformListenOnSend(request, _swapPatientResponseReceived);

    public Task<SendRequestResult<TransactionIMResponse>> SendUnsubscribeRequest(TransactionIMProcessRequest request) =>
        _PerformListenOnSend(request, _unsubscribeResponseReceived);

    /// <summary>
    /// Notifications are unsolicited and belong to no pending request, so they are not correlated
    /// with any send.
    /// </summary>
    public IObservable<Notification> NotificationReceived => _notificationReceived.SafeObservable();

    public void Reset()
    {
        _pipeclient.Reset();
    }

    public void Dispose()
    {
        _dispose.Dispose();
    }

    private void _MessageReceived(string message)
    {
        // A cheap substring check picks the type to try. If the Notification marker is present but
        // deserialization gives null, the message falls through to the response check. A message
        // with neither marker is dropped without a log.
        var notification = message.Contains("<Notification xmlns") ? TestHarnessXmlHelper.Deserialize<Notification>(message, _logger) : null;
        if (notification != null)
        {
            _notificationReceived.SafeOnNext(notification);

            return;
        }

        var resp = message.Contains("<TransactionIMBaseResponse xmlns") ? TestHarnessXmlHelper.Deserialize<TransactionIMBaseResponse>(message, _logger) : null;
        if (resp == null)
        {
            return;
        }

        switch (resp.MessageType)
        {
            case MessageType.GetPublicKey:
                _OnNext(_keyResponseReceived, resp);
                break;
            case MessageType.Subscribe:
                _OnNext(_subscribeResponseReceived, resp);
                break;
            case MessageType.SwapModule:
                _OnNext(_swapModuleResponseReceived, resp);
                break;
            case MessageType.SwapPatient:
                _OnNext(_swapPatientResponseReceived, resp);
                break;
            case MessageType.Delete:
                _OnNext(_deleteResponseReceived, resp);
                break;
            case MessageType.Unsubscribe:
                _OnNext(_unsubscribeResponseReceived, resp);
                break;
            case MessageType.Error:
                _OnNext(_errorResponseReceived, resp);
                // Every pending send also listens on the error subject, so each request in flight
                // completes with this error. The pipe client is then told about the connection
                // error.
                _pipeclient.OnConnectionError(resp);
                break;

            default:
                // An unlisted MessageType throws, with the type name passed as the parameter name.
                throw new ArgumentOutOfRangeException(resp.MessageType.ToString());
        }
    }

    private static void _OnNext<T>(IDisposeSafe<Subject<T>> sub, TransactionIMBaseResponse item)
        where T : TransactionIMBaseResponse
    {
        // A response whose runtime type is not T is logged and dropped rather than published. A
        // sender waiting on that subject then gets nothing, and ends by timeout unless an error
        // response arrives first.
        if (item is T t)
        {
            sub.SafeOnNext(t);
        }
        else
        {
            Log.Error("TransactionIMBaseResponse expected type:\n{expected}\nActual:{actual}", typeof(T), item?.GetType());
        }
    }

    private async Task<SendRequestResult<TResponse>> _PerformListenOnSend<TResponse>(TransactionIMBaseRequest request, DisposeSafeSubject<TResponse> tracked)
        where TResponse : TransactionIMBaseResponse
    {
        // Each call to factory builds one record. For a response only resp is set, for an error
        // only err is set, and for a timeout only the flag is true.
        var factory = FuncCreator<TResponse, TransactionIMErrorResponse, bool>.Build(
            (a, b, c) => new
            {
                resp = a, err = b, timeout = c
            });

        var m1 = tracked.SafeObservable().Select(x => factory.Invoke(x, null, false));
        var m2 = _errorResponseReceived.SafeObservable().Select(x => factory.Invoke(null, x, false));

        // Take(1) ends the stream at the first response or error. Replay(1), connected before the
        // send, buffers that item, so a reply that arrives before the await below is not lost.
        var shared = m1
            .Merge(m2)
            .Take(1)
            .Replay(1);
        // Disposing the connection when the method returns ends the subscriptions to both
        // subjects.
        using var connection = shared.Connect();

        var req = XmlHelper.SerializeObjectToXmlString(request);
        var sentRes = _pipeclient.SendMessage(req, request.MessageType);
        if (sentRes != PipeClientSendResult.Success)
        {
            // A failed send returns at once with its send result, and with no response, no error
            // and no timeout.
            return new SendRequestResult<TResponse>(sentRes, null, false, null);
        }

        // The fallback passed to TimeoutAfter builds the timeout record. If _GetAwaiterSafe
        // returns null, res is null and the result carries no response, no error and timeout
        // false.
        var res = await _GetAwaiterSafe(shared).TimeoutAfter(_responseTimeoutMs, () => factory.Invoke(null, null, true));
        // For example, an error that arrives first gives (Success, err, false, null), and a
        // matching reply gives (Success, null, false, resp).
        return new SendRequestResult<TResponse>(sentRes, res?.err, res?.timeout ?? false, res?.resp);
    }

    private static async Task<T> _GetAwaiterSafe<T>(IObservable<T> obsFirst)
        where T : class
    {
        try
        {
            // Awaiting an IObservable yields its last element and throws InvalidOperationException
            // if the sequence completes empty. That case is logged at Information, other failures
            // at Error, and both return null.
            return await obsFirst;
        }
        catch (InvalidOperationException e)
            when (e.Message.Contains("Sequence contains no elements"))
        {
            Log.Information(e, "Standard Transaction GetAwaiter - sequence contains no elements");
        }
        catch (Exception e)
        {
            Log.Error(e, "Standard Transaction GetAwaiter - unexpected exception");
        }

        return null;
    }
}
