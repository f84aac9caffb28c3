/*
 * Creates the COM patient access object on its own STA thread and returns a PatientAccessData
 * whose kill action ends that thread. _CreateCOM starts the thread and blocks until creation has
 * succeeded or failed. It then returns the wrapped object, or kills the thread and returns a
 * failure. After creation the thread waits on a reset event. Killing releases that event first,
 * then interrupts the thread, and aborts it if it is still alive after about ten seconds. If the
 * thread still does not stop, the failure is logged.
 */
using EM_PACC;
using System;
using System.Diagnostics;
using System.Threading;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using Serilog.Events;

namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// Creates the ALTATEC COM object on a dedicated STA thread and keeps that thread alive until
    /// killed, since the COM object is tied to the apartment that created it.
    /// </summary>
    public class PatientAccessCOMFactory : IPatientAccessCOMFactory, IPatientAccessFactory
    {
        private static int _threadInstanceCount;

        private readonly AltatecSingleRaiseLogger _singleRaiseLogger;

        public PatientAccessCOMFactory(ISystemCalls systemCalls) =>
            _singleRaiseLogger = new AltatecSingleRaiseLogger(systemCalls);

        public SystemProviderResult<PatientAccessData> CreateAccessData() => _CreateCOM();

        private SystemProviderResult<PatientAccessData> _CreateCOM()
        {
            // The thread body and the local kill functions capture these locals; the thread writes
            // altatecPatientAccess and failedResult before it sets the initialise event, and the
            // caller waits on that event before reading them.
            IPatientAccess_20100519 altatecPatientAccess = null;
            var threadAliveResetEvent = new ManualResetEventSlim(false);
            SystemProviderResult<PatientAccessData> failedResult = null;
            Thread staThread;

            using (var threadInitialiseResetEvent = new ManualResetEventSlim(false))
            {
                staThread = new Thread(() =>
                {
                    try
                    {
                        altatecPatientAccess = (PatientAccess_20100519) Activator.CreateInstance(
                            System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(
                                new Guid("80B5A9D9-D385-436F-8A83-D7F22A8B283F")));
                    }
                    catch (System.IO.FileNotFoundException ex)
                    {
                        // A missing file produces the specific DLL error result, logged once per
                        // distinct exception text.
                        _singleRaiseLogger.LogVerbose(ex.ToString(), ex, "ALTATEC DLL Error");
                        failedResult = SystemProviderResult
                            .Fail<PatientAccessData>(
                                SystemProviderStateType.Error,
                                "EMISDLL Error",
                                MessageType.ALTATECDllError);
                    }
                    catch (Exception ex)
                    {
                        // Any other creation error leaves failedResult null, so the caller falls
                        // back to the "Unknown error" NullDataFail result.
                        _singleRaiseLogger.LogVerbose(ex.ToString(), ex, "Could not create patient access data");
                    }
                    finally
                    {
                        // The event is set in finally, so the waiting caller is released however
                        // creation ends.
                        threadInitialiseResetEvent.Set();
                    }

                    // Thread should finish once it gets Dispose call or when parent process stops
                    // Use Interrupt or Abort to stop thread
                    void _Wait() => threadAliveResetEvent?.Wait();

                    // The thread stays here until the alive event is set or the thread is
                    // interrupted or aborted; the exceptions those stops raise are swallowed.
                    _PerformWithThreadExceptionHandling(
                        _Wait,
                        ex => _singleRaiseLogger.LogError(ex.ToString(), ex, "ALTATEC Thread Join"));
                });

                staThread.Name = $"ALTATEC COM Thread {Interlocked.Increment(ref _threadInstanceCount)}";
                staThread.SetApartmentState(ApartmentState.STA);
                staThread.IsBackground = true;
                staThread.Start();
                // Blocks until creation has finished, so the captured results are only read after
                // that point.
                threadInitialiseResetEvent.Wait();
            }

            // The controller is built even when creation failed, so that its kill action can end
            // the waiting thread.
            var controller = new PatientAccessData(
                "COM DLL Wrapper",
                new AltatecComWrapper(altatecPatientAccess),
                _KillALTATECThread);

            if (altatecPatientAccess == null)
            {
                controller.KillThread();
                return failedResult ?? SystemProviderResult.Fail<PatientAccessData>(
                    SystemProviderStateType.Error,
                    "Unknown error",
                    MessageType.NullDataFail);
            }

            return SystemProviderResult.Create(controller);

            void _SetALTATECAliveResetEvent()
            {
                // Swapping in null turns a second kill call into a no-op, and a thread that
                // reaches its null-conditional wait after this returns at once.
                var oldEvent = Interlocked.Exchange(ref threadAliveResetEvent, null);
                oldEvent?.Set();
                oldEvent?.Dispose();
            }

            void _KillALTATECThread()
            {
                // Releasing the event first lets the thread leave on its own; the interrupt and
                // abort that follow only matter if it has not.
                PerformSafe.Action(_SetALTATECAliveResetEvent, "SetALTATECAliveResetEvent: Thread Alive Event", LogEventLevel.Error);
                PerformSafe.Action(() => _KillThread(staThread), "KillALTATECThreadFail: Outer Kill Loop", LogEventLevel.Error);
            }
        }

        private void _KillThread(Thread thread)
        {
            var watch = Stopwatch.StartNew();
            var sleepLimitMs = 10 * 1000;

            _PerformWithThreadExceptionHandling(
                () => thread.Interrupt(),
                ex => _singleRaiseLogger.LogError(ex.ToString(), ex, "Interrupt ALTATEC Thread"));

            if (_WaitForLimitForThreadToExit(thread, sleepLimitMs))
                return;

            _PerformWithThreadExceptionHandling(
                () => thread.Abort(),
                ex => _singleRaiseLogger.LogError(ex.ToString(), ex, "Abort ALTATEC Thread"));

            if (_WaitForLimitForThreadToExit(thread, sleepLimitMs))
                return;

            // Reached only when the thread survives both the interrupt and the abort; both limits
            // are logged as 10,000 ms, together with the measured total.
            _singleRaiseLogger.LogError(
                "Kill ALTATEC Thread Fail",
                null,
                "Kill ALTATEC Thread Fail\nCould not terminate thread: '{threadName}'\nThread Interupt with {sleepLimitMs}ms wait\nThread Abort with {abortLimitMs}ms wait\nTotal {elapsedSeconds}(s) wait",
                thread.Name,
                sleepLimitMs,
                sleepLimitMs,
                watch.Elapsed.TotalSeconds);
        }

        private static bool _WaitForLimitForThreadToExit(Thread thread, int sleepLimitMs)
        {
            // Checks every 25 ms: with a 10,000 ms limit that is at most 400 checks, so about ten
            // seconds plus sleep overshoot.
            for (var i = 0; i < sleepLimitMs; i += 25)
            {
                if (!thread.IsAlive)
                    return true;

                Thread.Sleep(25);
            }

            return false;
        }

        /// <summary>
        /// Stop exceptions from an interrupt or abort are expected and ignored, as is
        /// ObjectDisposedException from waiting on an event the kill path has disposed; only other
        /// exceptions reach the handler.
        /// </summary>
        private static void _PerformWithThreadExceptionHandling(
            Action fnTry,
            Action<Exception> fnOnUnexpectedException)
        {
            try
            {
                fnTry();
            }
            catch (ThreadAbortException)
            { }
            catch (ThreadInterruptedException)
            { }
            catch (ObjectDisposedException)
            { }
            catch (Exception ex)
            {
                fnOnUnexpectedException(ex);
            }
        }
    }
}
