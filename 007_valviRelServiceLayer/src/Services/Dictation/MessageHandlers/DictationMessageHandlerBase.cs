/*
 * Shared base for dictation message handlers. HandleMessage opens a log context tagged with the
 * message type and request id, then calls the subclass's HandleMessageCore. The context stays open
 * until Dispose, so log entries written during handling carry those tags.
 */
using System;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers.Helpers;
using valviRel.ServiceLayer.Services.Dictation.Dto;

namespace valviRel.ServiceLayer.Services.Dictation.MessageHandlers;

public abstract class DictationMessageHandlerBase<TRequest> :
    IDictationMessageHandlerBase<TRequest>,
    IDisposable
    where TRequest : DictationWebToNativeMessageBase
{
    /// <summary>
    /// Holds the scope opened by the most recent HandleMessage call, and stays null until the first
    /// call, which is why Dispose uses the null check.
    /// </summary>
    private IDisposable _logContext;

    public async Task HandleMessage(TRequest message)
    {
        _logContext = LogContext.SetLogContext(message.Type, message.RequestId);
        await HandleMessageCore(message);
    }

    protected abstract Task HandleMessageCore(TRequest request);

    public void Dispose()
    {
        _logContext?.Dispose();
    }

    /// <summary>
    /// Added by the resize handlers so that their content heights exclude the window's title bar.
    /// </summary>
    protected int TitleBarHeight => 22;
}
