/*
 * Collects emitted Serilog events in a concurrent queue, so several threads can log at once, and
 * GetAndFlush hands the pending events back as an immutable list through the DequeueAll extension.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using Serilog.Core;
using Serilog.Events;

namespace valviRel.Shared.Logging;

public class InMemorySink : ILogEventSink
{
    private readonly ConcurrentQueue<LogEvent> _queue = new();
    
    public void Emit(LogEvent logEvent) =>
        _queue.Enqueue(logEvent);

    public ImmutableList<LogEvent> GetAndFlush() =>
        _queue.DequeueAll();
}
