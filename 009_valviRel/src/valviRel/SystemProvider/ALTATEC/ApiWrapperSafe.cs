/*
 * Runs each call against one shared IApiWrapper under a single lock and turns any thrown exception
 * into a fallback value the caller supplies. The void Perform goes through the same generic path,
 * with Unit.Instance as its fallback.
 */
using System;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    // IApiWrapper is single-threaded, hence an instance of this "decorator" ensures single-thread always.
    public class ApiWrapperSafe
    {
        private readonly IApiWrapper _apiWrapper;
        /// <summary>
        /// The lock belongs to each instance, so two ApiWrapperSafe objects wrapping the same
        /// IApiWrapper do not block each other.
        /// </summary>
        private readonly object _lock = new object();
        public ApiWrapperSafe(IApiWrapper apiWrapper)
        {
            _apiWrapper = apiWrapper;
        }

        public void Perform(Action<IApiWrapper> fnPerform,Action<Exception> onException = null)
        {
            _PerformWithDefault(fnPerform.BindWithFixedReturn(Unit.Instance), onException, Unit.Instance);
        }
        public T Perform<T>(Func<IApiWrapper, T> fnPerform, T exceptionValue, Action<Exception> onException = null)
        {
            return _PerformWithDefault(fnPerform, onException, exceptionValue);
        }

        private T _PerformWithDefault<T>(Func<IApiWrapper, T> fnPerform, Action<Exception> onException, T exceptionValue)
        {
            try
            {
                // The lock is released before the catch block runs, so onException executes
                // outside it.
                lock (_lock)
                {
                    return fnPerform(_apiWrapper);
                }
            }
            catch (Exception ex)
            {
                // If onException is null, the exception is dropped and only exceptionValue shows
                // the failure.
                onException?.Invoke(ex);
                return exceptionValue;
            }
        }
    }
}
