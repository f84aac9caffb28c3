/*
 * Runs a COM connection on a dedicated background STA thread and hands callers a VisionAccessData
 * through which work reaches that thread. _Create starts the thread, which builds the wrapper
 * through the subclass's _CreateComWrapper and signals the waiting caller. The thread then loops,
 * taking (Guid, action) pairs from a shared queue, running each against the wrapper, and adding
 * the finished Guid to a shared bag. The stop delegate given to VisionAccessData sets a shared
 * flag to end the loop, waits up to 10 s, and then escalates to Interrupt and Abort. Create
 * returns a failed result, after stopping the thread, when the access data reports an unsuccessful
 * creation.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Valvirel.Library.Extensions;
using Serilog.Events;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    public abstract class VisionAccessFactoryBase
    {
        /// <summary>
        /// Static, so it is shared by all factories; it is used only to give each worker thread a
        /// distinct numbered name.
        /// </summary>
        private static int _threadInstanceCount;
        private readonly IVisionLogger _logger;

        protected abstract IVisionComWrapper _CreateComWrapper();

        public VisionAccessFactoryBase(IVisionLogger logger)
        {
            this._logger = logger;
        }

        /// <summary>
        /// A connection whose wrapper could not be created is a failure, and its thread is released.
        /// </summary>
        public WrappedResult<VisionAccessData> Create()
        {
            var accessData = _Create();
            if (accessData.SuccessfulCreation)
            {
                return WrappedResult.Create(accessData);
            }

            // Stops the worker started by _Create before the failure is returned, so the thread
            // does not keep polling.
            accessData.KillThread();
            return WrappedResult.Fail<VisionAccessData>("Could not create the Vision connection");
        }


        private VisionAccessData _Create()
        {
            IVisionComWrapper comObject = null;
            // This queue and the bag below are shared between the worker thread and the returned
            // VisionAccessData; the bag records the Guid of each action that has finished.
            var queueActions = new ConcurrentQueue<Tuple<Guid, Action<IVisionComWrapper>>>();
            var setCompletedActions = new ConcurrentBag<Guid>();
            // Captured by both the worker loop and the stop delegate; setting it to true ends the
            // loop once the current action returns.
            bool killThread = false;
            Thread staThread = null;

            using (var threadInitialiseResetEvent = new ManualResetEventSlim(false))
            {
                staThread = new Thread(delegate ()
                {
                    try
                    {
                        // Creating the wrapper on the STA thread means every queued action later
                        // runs on the same thread that created the COM object.
                        comObject = this._CreateComWrapper();
                    }
                    catch (System.IO.FileNotFoundException ex)
                    {
                        this._logger.LogOnce(ex, "VisionDLL Error");
                    }
                    catch (Exception ex)
                    {
                        this._logger.LogOnce(ex, "Create Vision PatientAccessData Error");
                    }
                    finally
                    {
                        // Set in finally so that the caller's Wait returns even when construction
                        // throws; comObject then stays null.
                        threadInitialiseResetEvent.Set();
                    }
                    _PerformWithThreadExceptionHandling(delegate
                    {
                        while (killThread == false)
                        {
                            if (queueActions.Count > 0)
                            {
                                Guid? alternativeGuid = null;
                                try
                                {
                                    // If TryDequeue returns false, entry is null and the
                                    // null-conditional calls make this pass a no-op.
                                    queueActions.TryDequeue(out var entry);
                                    alternativeGuid = entry?.Item1;
                                    entry?.Item2?.Invoke(comObject);
                                }
                                catch (Exception ex)
                                {
                                    // Marks the item completed before moving on, so a caller
                                    // polling for it is not left waiting after it fails.
                                    if (alternativeGuid != null)
                                        setCompletedActions.Add(alternativeGuid.Value);

                                    this._logger.LogOnce(ex, "UnhandledException: when trying to dequeue work");
                                    // The loop carries on, so one failing action does not stop
                                    // the worker for later items.
                                    continue;
                                }

                                if (alternativeGuid != null)
                                    setCompletedActions.Add(alternativeGuid.Value);
                            }
                            else
                            {
                                // Polls every 25 ms while the queue is empty rather than blocking
                                // on a signal.
                                Thread.Sleep(25);
                            }
                        }
                    }, delegate (Exception ex)
                    {
                        this._logger.LogOnce(ex, "VisionThreadJoin: Unexpected exception on thread which is connected to Vision");
                    });
                }) { Name = $"INPS COM Thread {Interlocked.Increment(ref _threadInstanceCount)}" };
                staThread.SetApartmentState(ApartmentState.STA);
                staThread.IsBackground = true;
                staThread.Start();

                // Blocks until the worker has tried to create the wrapper, so comObject is
                // assigned, or left null, before it is passed to VisionAccessData.
                threadInitialiseResetEvent.Wait();
            }

            return new VisionAccessData(comObject, delegate
            {
                Action setThreadAliveResetEvent = delegate
                {
                    killThread = true;
                };

                PerformSafe.Action(setThreadAliveResetEvent, "SetVisionAliveResetEvent: Thread Alive Event", LogEventLevel.Error);

                // The flag is only read between actions, so a thread busy in a long COM call can
                // outlast the 10 s wait and fall through to _KillThread.
                if (_WaitForLimitForThreadToExit(staThread, 10000))
                {
                    return;
                }

                PerformSafe.Action(delegate
                {
                    this._KillThread(staThread);
                }, "KillVisionThreadFail: Outer Kill Loop", LogEventLevel.Error);
            }, queueActions, setCompletedActions);

        }

        private void _KillThread(Thread thread)
        {
            var defaultWaitMs = 10000;

            // Interrupt takes effect once the thread blocks, for example in its 25 ms Sleep.
            _PerformWithThreadExceptionHandling(thread.Interrupt, delegate (Exception ex)
            {
                this._logger.LogOnce(ex, "InterruptVisionThread: Unexpected exception when thread gets killed");
            });


            if (_WaitForLimitForThreadToExit(thread, defaultWaitMs))
            {
                return;
            }

            // Abort is tried only after the interrupt has not ended the thread within the wait.
            _PerformWithThreadExceptionHandling(thread.Abort, delegate (Exception ex)
            {
                this._logger.LogOnce(ex, "AbortVisionThread: Unexpected exception when aborting thread");
            });

            if (_WaitForLimitForThreadToExit(thread, defaultWaitMs))
            {
                return;
            }

            var message =
                $"\nCould not terminate thread: '{thread.Name}'\n" +
                $"Thread Interupt with {defaultWaitMs}ms wait\n" +
                $"Thread Abort with {defaultWaitMs}ms wait";

            // Reached only when neither Interrupt nor Abort ended the thread within its wait; the
            // thread is then left running.
            this._logger.LogOnce("KillVisionThreadFail - {message}", message);
        }


        private static bool _WaitForLimitForThreadToExit(Thread thread, int sleepLimitMs)
        {
            var step = 25;
            // Checks IsAlive every 25 ms; with a 10000 ms limit that is 400 checks, and it returns
            // true as soon as the thread has exited.
            for (var i = 0; i < sleepLimitMs; i += step)
            {
                if (thread.IsAlive == false)
                    return true;

                Thread.Sleep(step);
            }
            return false;
        }

        /// <summary>
        /// Ignores the abort and interrupt exceptions that _KillThread raises on the worker, and
        /// passes any other exception to the callback. The runtime rethrows a ThreadAbortException
        /// at the end of its catch block, so an aborted worker still ends.
        /// </summary>
        private static void _PerformWithThreadExceptionHandling(Action fnTry, Action<Exception> fnOnUnexpectedException)
        {
            try
            {
                fnTry();
            }
            catch (ThreadAbortException)
            {
                // ignore
            }
            catch (ThreadInterruptedException)
            {
                // ignore
            }
            catch (Exception ex)
            {
                fnOnUnexpectedException(ex);
            }
        }
    }
}
