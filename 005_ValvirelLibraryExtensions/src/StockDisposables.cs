/*
 * Ready-made disposables: a shared no-op instance, and a wrapper that runs an action through Rx
 * Disposable.Create, so repeated Dispose calls run that action once.
 */
using System;
using System.Reactive.Disposables;

namespace Valvirel.Library.Extensions
{
    public class EmptyDisposable : IDisposable
    { 
        public static IDisposable Instance { get; } = new EmptyDisposable();
        /// <summary>
        /// The private constructor keeps Instance as the only object of this type.
        /// </summary>
        private EmptyDisposable() { }
        public void Dispose() { }
    }
    
    public class ActionDisposable : IDisposable
    {
        public static ActionDisposable Create(Action onDispose) => new ActionDisposable(onDispose);
        public ActionDisposable(Action onDispose) => _onDispose = Disposable.Create(onDispose);
        
        private readonly IDisposable _onDispose;
        public void Dispose() => _onDispose.Dispose();
    }
}
