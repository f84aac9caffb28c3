using Valvirel.Library.Extensions.Interfaces;
using System;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Lowest level of system wrapper - no business logic/side effect containing code should be here
    /// </summary>
    public interface ISystemCallsUtility
    {
        IStopWatch NewStopwatch();
        /// <summary>
        /// Paired with NewStopwatch so a caller can choose a stopped stopwatch or one already
        /// started, as with Stopwatch.StartNew.
        /// </summary>
        IStopWatch StopwatchStartNew();
        DateTime DateTimeNow { get; }
        DateTimeOffset DateTimeOffsetNow { get; }
        double RandomDouble();
        ITypeSignature GenerateTypeSignature<T>();
        int RandomInteger(int minValue, int maxValue);
    }
}
