/*
 * Holds back log writes made while an operation runs, then releases them at a level chosen from
 * how the operation ended. Each BufferDowngrade method suspends the buffer state for the current
 * async flow, runs the callback, and on return or throw calls RaiseAndResume with one level for
 * every event or with a per-event chooser. Write is the entry point for log output: while the
 * state is suspended it stores the event with its emit callback, and otherwise it emits at Normal
 * at once. Nested calls share one state, and only the outermost resume replays the captured
 * events, in capture order.
 */
using System.Threading;
using Valvirel.Library.Extensions;
using System.Threading.Tasks;
using System;
using System.Collections.Immutable;
using Serilog.Events;

namespace valviRel.Shared.Logging;

public static class LogEventBuffer
{
    public static T BufferDowngradeOnSuccess<T>(Func<T> fnPerform)
    {
        var state = _Suspend();

        try
        {
            T result = fnPerform();
            state.RaiseAndResume(Level.Downgraded);
            return result;
        }
        catch
        {
            state.RaiseAndResume(Level.Normal);
            throw;
        }
    }
    
    public static async Task<T> BufferDowngradeOnSuccessAsync<T>(Func<Task<T>> fnPerform)
    {
        var state = _Suspend();

        try
        {
            T result = await fnPerform();
            state.RaiseAndResume(Level.Downgraded);
            return result;
        }
        catch
        {
            state.RaiseAndResume(Level.Normal);
            throw;
        }
    }
    
    public static async Task<T> BufferDowngradeAsync<T>(
        Func<Task<T>> fnPerform,
        Func<LogEvent, bool> fnShouldDowngrade,
        Func<LogEvent, Exception, bool> fnOnExceptionShouldDowngrade)
    {
        var state = _Suspend();

        try
        {
            T result = await fnPerform();
            state.RaiseAndResume(le => fnShouldDowngrade(le) ? Level.Downgraded : Level.Normal);
            
            return result;
        }
        catch (Exception ex)
        {
            state.RaiseAndResume(le => fnOnExceptionShouldDowngrade(le, ex) ? Level.Downgraded : Level.Normal);
            throw;
        }
    } 
        
    /// <summary>
    /// AsyncLocal gives each async flow its own value. The wrapper is created once by the first
    /// _Suspend, so nested calls in the same flow reach the same BufferState through it.
    /// </summary>
    private static readonly AsyncLocal<ItemWrapper<BufferState>> _state = new();

    private class BufferState
    {
        private int _suspensionDepth;
        private ImmutableList<(LogEvent, Action<Level>)> _actions = ImmutableList<(LogEvent, Action<Level>)>.Empty;

        public bool IsSuspended => _suspensionDepth > 0;
            
        public void Suspend() =>
            Interlocked.Increment(ref _suspensionDepth);

        /// <summary>
        /// ImmutableList.Add returns a new list, which is reassigned here. Captured events keep the
        /// order in which Write received them.
        /// </summary>
        public void Capture(LogEvent logEvent, Action<Level> emit) => 
            _actions = _actions.Add((logEvent, emit));

        public void RaiseAndResume(Level level) =>
            RaiseAndResume(_ => level);

        public void RaiseAndResume(Func<LogEvent, Level> fnGetLevelForLog)
        {
            // Only the resume that brings the depth back to zero replays anything. With two nested
            // calls the depth reaches 2. The inner resume drops it to 1 and emits nothing, even if
            // the inner operation threw. The outer resume then emits every captured event using
            // its own level or chooser.
            if(Interlocked.Decrement(ref _suspensionDepth) == 0)
            {
                _actions.ForEach(pair => pair.Item2(fnGetLevelForLog(pair.Item1)));
                _actions = ImmutableList<(LogEvent, Action<Level>)>.Empty;
            }
        }
    }

        
    public enum Level
    {
        Normal=0,
        Downgraded=1
    }

    public static void Write(LogEvent logEvent, Action<Level> emit)
    {
        var state = _state.Value?.Item;
            
        // Without a suspended state, a missing state or a depth of zero, the event is written
        // immediately at Normal and nothing is buffered.
        if(state?.IsSuspended == true)
            state.Capture(logEvent, emit);
        else
            emit(Level.Normal);
    }

    private static BufferState _Suspend()
    {
        _state.Value ??= ItemWrapper.Create(new BufferState());
            
        var state = _state.Value.Item;
        state.Suspend();
        return state;
    }
}
