/*
 * Caches a getter's result for a time window: GetBuffered calls fnGet when the stopwatch is not
 * running or its elapsed time has reached the buffer, then resets and restarts the stopwatch;
 * other calls return the stored value.
 */
namespace Valvirel.Library.Extensions
{
    public static class BufferedRequest
    {
        public static BufferedRequest<T> Create<T>(IStopWatch stopWatch, TimeSpan buffer, Func<T> fnGet) where T : class
        {
            return new BufferedRequest<T>(stopWatch, buffer, fnGet);
        }
    }
    
    public class BufferedRequest<T> where T : class
    {
        private readonly IStopWatch _stopWatch;
        private readonly TimeSpan _buffer;
        private readonly Func<T> _fnGet;

        private T? _currentValue;

        public BufferedRequest(IStopWatch stopWatch, TimeSpan buffer, Func<T> fnGet)
        {
            this._stopWatch = stopWatch;
            this._buffer = buffer;
            this._fnGet = fnGet;
        }

        public T GetBuffered()
        {
            // The check is >=, so with a 5-second buffer a call at exactly 5 s elapsed fetches
            // again.
            if (!this._stopWatch.IsRunning || this._stopWatch.Elapsed >= this._buffer)
            {
                this._currentValue = _fnGet();
                this._stopWatch.Reset();
                this._stopWatch.Start();
            }

            return this._currentValue!;
        }
    }
}
