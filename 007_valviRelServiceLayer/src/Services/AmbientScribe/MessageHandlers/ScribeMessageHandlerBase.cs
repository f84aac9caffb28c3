/*
 * Provides two base classes for scribe message handlers: one for commands with no reply, and one
 * for request and response pairs. Each public HandleMessage opens a log context from the message's
 * Type and RequestId, then awaits the subclass's HandleMessageCore.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers.Helpers;
using valviRel.Shared.DTO.AmbientScribe;
using System;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers;

public abstract class ScribeMessageHandlerBase<TCommand> : IScribeMessageHandlerBase<TCommand> where TCommand : AmbientScribeWebToNativeMessageBase
{
    private IDisposable _logContext;

    protected abstract Task HandleMessageCore(TCommand request);

    protected ScribeMessageHandlerBase()
    { }

    public async Task HandleMessage(TCommand message)
    {
        // The context handle is kept in a field and released only when Dispose is called. Log
        // entries written from here until disposal carry the message type and request id.
        _logContext = LogContext.SetLogContext(message.Type, message.RequestId);
        
        await HandleMessageCore(message);
    }

    public void Dispose()
    {
        _logContext?.Dispose();
    }
}

public abstract class ScribeMessageHandlerBase<TRequest, TResponse> : IScribeMessageHandlerBase<TRequest, TResponse>
    where TRequest : AmbientScribeWebToNativeMessageBase
    where TResponse : AmbientScribeNativeToWebMessageBase
{
    private IDisposable _logContext;

    protected abstract Task<TResponse> HandleMessageCore(TRequest request);

    protected ScribeMessageHandlerBase()
    { }

    public async Task<TResponse> HandleMessage(TRequest message)
    {
        _logContext = LogContext.SetLogContext(message.Type, message.RequestId);
        
        return await HandleMessageCore(message);
    }

    public void Dispose()
    {
        _logContext?.Dispose();
    }
}
