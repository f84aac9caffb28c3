/*
 * Opens a per-message logging scope for Scribe or Dictation handling. The scope is an operation
 * log context named by message type and correlation id, plus a new Sentry scope tagged with the
 * product name, and both are returned together as one disposable.
 */
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared.Extensions;
using valviRel.Shared.DTO.AmbientScribe;
using System;
using valviRel.ServiceLayer.Services.Dictation.Dto;
using Sentry;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers.Helpers;

public static class LogContext
{
    public static IDisposable SetLogContext(AmbientScribeMessageType? type, string correlationId) => _SetLogContext(type?.ToString(), correlationId, "Scribe");
    public static IDisposable SetLogContext(DictationMessageType? type, string correlationId) => _SetLogContext(type?.ToString(), correlationId, "Dictation");
    
    private static IDisposable _SetLogContext(string typeString, string correlationId, string product)
    {
        // A null message type is logged as Unknown.
        var operationContext = OperationLogContext.CreateLogContextForOperation(typeString ?? "Unknown", correlationId);
        // The scope is pushed before ConfigureScope so that the product tag lands on the new
        // scope, not the outer one.
        var sentryScopeContext = SentrySdk.PushScope();
        
        SentrySdk.ConfigureScope(scp => { scp.SetTag("product", product); });

        return sentryScopeContext.Combine(operationContext);
    }
}
