/*
 * Declares wrappers for sleep, delay, cancellation sources and running tasks. The TaskRun
 * overloads take synchronous delegates, except one that takes Func<Task> with a token. TaskRunTask
 * takes asynchronous delegates and no token.
 */
namespace Valvirel.Library.Extensions
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public interface ISystemCallsTasks 
    {
        void ThreadSleep(int millisecondsTimeout);

        CancellationTokenSource CreateCancellationTokenSource(TimeSpan timeout);

        Task TaskDelay(TimeSpan sleepSpan);

        Task TaskDelay(TimeSpan sleepSpan, CancellationToken token);

        Task<T> TaskRun<T>(Func<T> fnGetValue);

        Task TaskRun(Func<Task> fnGetValue, CancellationToken token);
 
        Task TaskRunTask(Func<Task> fnRun);

        Task<T> TaskRunTask<T>(Func<Task<T>> fnRun);

        Task TaskRun(Action fnRun);

        Task TaskRun(Action fnRun, CancellationToken token);
    }
}
