/*
 * Shuts down updater or chain processes in stages that get harsher as each one fails. First it
 * asks each process over the inter-process channel to close and polls until all have exited. If a
 * request fails or the wait runs out, it closes the main windows of the survivors and waits again.
 * Any processes still alive then get close and kill calls. The public methods differ only in the
 * pipe message they send and their poll interval and time limit. They work either on a given list
 * or on all same-named processes of the current user. They return true once nothing is left
 * running.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Services
{
    public class CloseProcessService : ICloseProcessService
    {
        private readonly IInterChainProcessService _interChainProcessService;
        private readonly ISystemCalls _systemCalls;
        
        /// <summary>
        /// Updaters are polled every 50 ms for up to 2 s per waiting stage; chains are polled every
        /// 250 ms for up to 10 s.
        /// </summary>
        private const Int32 _updaterLoopTimeMs = 50;
        private const Int32 _updaterMaxCloseTimeMs = 2000;
        
        private const Int32 _chainLoopTimeMs = 250;
        private const Int32 _chainMaxCloseTimeMs = 10000;

        /// <summary>
        /// Time limit passed to each pipe close request, per process.
        /// </summary>
        private const Int32 _sendCloseTimeoutMs = 250;

        public CloseProcessService(IInterChainProcessService interChainProcessService, ISystemCalls systemCalls)
        {
            _interChainProcessService = interChainProcessService;
            _systemCalls = systemCalls;
        }

        public Boolean CloseUpdaterProcesses(ImmutableArray<ProcessInfo> processes)
        {
            return _CloseProcessesWithPipesThenHardKill(processes, _CloseUpdaterSafeWithPipe, _updaterLoopTimeMs,
                _updaterMaxCloseTimeMs);
        }

        public Boolean CloseAllUpdaterProcesses(String updaterProcessName)
        {
            var optProcesses = _systemCalls.GetProcessesByNameForUserSafe(updaterProcessName);

            return _CloseProcessesWithPipesThenHardKill(optProcesses, _CloseUpdaterSafeWithPipe, _updaterLoopTimeMs,
                _updaterMaxCloseTimeMs);
        }
        
        public Boolean CloseChainProcesses(ImmutableArray<ProcessInfo> processes)
        {
            return _CloseProcessesWithPipesThenHardKill(processes, _CloseChainSafeWithPipe, _chainLoopTimeMs,
                _chainMaxCloseTimeMs);
        }

        public Boolean CloseAllChainProcesses(String chainProcessName)
        {
            var optProcesses = _systemCalls.GetProcessesByNameForUserSafe(chainProcessName);

            return _CloseProcessesWithPipesThenHardKill(optProcesses, _CloseChainSafeWithPipe, _chainLoopTimeMs,
                _chainMaxCloseTimeMs);
        }
        
        /// <summary>
        /// Shared by all four public methods; fnCloseProcessWithPipeSafe chooses the updater or
        /// chain message for each process id.
        /// </summary>
        private Boolean _CloseProcessesWithPipesThenHardKill(ImmutableArray<ProcessInfo>? processes,
            Func<Int32, Boolean> fnCloseProcessWithPipeSafe, Int32 loopTimeMilliseconds, Int32 closeWaitMaxMs)
        {
            // A null list, as GetProcessesByNameForUserSafe may return, or an empty one, means
            // there is nothing to close and counts as success.
            if (!processes.HasValue)
            {
                return true;
            }

            var arrProcesses = processes.Value;
            if (arrProcesses.None())
            {
                return true;
            }

            // Every process is still sent the request even after one fails, but any failure skips
            // the wait below and goes straight to the window and kill fallback.
            var anySendCloseFailures = false;
            foreach (var process in arrProcesses)
            {
                if (!fnCloseProcessWithPipeSafe(process.Id))
                {
                    anySendCloseFailures = true;
                }
            }

            if (!anySendCloseFailures)
            {
                //wait for all of them to close:
                if (
                    WhileLoopHelpers.PerformWorkOnLoop(_systemCalls, loopTimeMilliseconds, closeWaitMaxMs, () =>
                        {
                            return arrProcesses.All(_ProcessHasExitedSafe);
                        },
                        Actions.Empty
                    )
                )
                {
                    return true;
                }
            }

            // Reached when a pipe request failed or the processes did not all exit within
            // closeWaitMaxMs.
            return _CloseProcessesWindowThenKillSafe(arrProcesses, loopTimeMilliseconds, closeWaitMaxMs);
        }

        private Boolean _CloseProcessesWindowThenKillSafe(ImmutableArray<ProcessInfo> initial, int loopTimeMilliseconds,  Int32 closeWaitMaxMs)
        {
            // Only processes still running are worked on from here, so those that obeyed the pipe
            // request are left alone.
            var processes = initial.FilterToImmutableList(x => !_ProcessHasExitedSafe(x));
            if (processes.None())
            {
                return true;
            }

            // The names are gathered outside the guarded block so the log message can list them; a
            // null entry is shown as "<empty>".
            var strProcessesNeedingClosed = processes.Select(x => x?.ProcessName ?? "<empty>").ToJoinedWithNewline();
            // Any exception in the block below gives false, with the names and wait time in the
            // message.
            return PerformSafe.PerformWithDefault(() =>
            {
                // Only processes whose main-window close call returned true are waited on; a
                // throwing call counts as false.
                var windowSentCloseData = processes.Select(x => new {
                    Id = x.Id,
                    SentClose = PerformSafe.PerformNoLog(() => _systemCalls.ProcessCloseMainWindow(x.Id), false),
                    }).FilterToImmutableList(x => x.SentClose);
                
                // The result is ignored because the exit state of every process is checked again
                // right after.
                WhileLoopHelpers.PerformWorkOnLoop(_systemCalls, loopTimeMilliseconds, closeWaitMaxMs, () =>
                    {
                        return windowSentCloseData.All(x => _systemCalls.ProcessHasExitedSafe(x.Id));
                    },
                    Actions.Empty
                );

                // Includes processes whose window close failed, as well as those that ignored it.
                var stubbornProcess = processes.FilterToImmutableList(x => !_ProcessHasExitedSafe(x));
                if (stubbornProcess.None())
                {
                    return true;
                }

                // Each close and kill call is wrapped on its own, so one failing process does not
                // stop the rest; kill runs after close for every stubborn process.
                stubbornProcess.ForEach(process =>
                    PerformSafe.ActionNoLog(() => _systemCalls.CloseProcessesWithId(process.Id)));
                
                stubbornProcess.ForEach(process =>
                    PerformSafe.ActionNoLog(() => _systemCalls.KillProcessesWithId(process.Id)));

                // Final answer over all processes that were running when the fallback began, not
                // only the stubborn ones.
                return processes.All(_ProcessHasExitedSafe);
            }, false, $"Close Process Safe:\n{strProcessesNeedingClosed}\nWait ms: {closeWaitMaxMs}");
        }

        private Boolean _ProcessHasExitedSafe(ProcessInfo x)
        {
            return _systemCalls.ProcessHasExitedSafe(x.Id);
        }

        /// <summary>
        /// Each pipe close request is limited to _sendCloseTimeoutMs. An exception becomes false,
        /// which sends the caller down the fallback path.
        /// </summary>
        private Boolean _CloseUpdaterSafeWithPipe(Int32 processId)
        {
            return PerformSafe.PerformWithDefault(() => _interChainProcessService.SendCloseUpdater(processId, _sendCloseTimeoutMs),
                    false, "Exception closing updater using pipes");
        }
        
        private Boolean _CloseChainSafeWithPipe(Int32 processId)
        {
            return PerformSafe.PerformWithDefault(() => _interChainProcessService.SendCloseChain(processId, _sendCloseTimeoutMs),
                    false, "Exception closing Chain using pipes");
        }
    }
}
