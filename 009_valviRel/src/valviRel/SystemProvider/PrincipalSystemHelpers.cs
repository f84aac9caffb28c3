/*
 * Turns periodic polling into change signals for the principal system. Each public method builds
 * on _PollAtInterval, which emits a Unit on the thread-pool scheduler at a fixed interval while
 * the cancellation token has not been signalled. The workflow variant combines that timer with the
 * workflow-active stream. The Altatec variant samples a process snapshot on each tick and emits
 * only when the snapshot differs from the previous one.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using valviRel.SystemProvider.ALTATEC;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider
{
    public static class PrincipalSystemHelpers
    {
        public static IObservable<Unit> GeneratePatientChangeTicks(ISchedulerProvider schedulerProvider, IPrincipalSystemPollSettingsBase pollSettings, CancellationToken token) =>
            _PollAtInterval(schedulerProvider, token, pollSettings.PatientPollInterval);

        public static IObservable<bool> GeneratePatientChangeTicksWhenWorkflowActive(IPatientWorkflowActiveService workflowActiveService, ISchedulerProvider schedulerProvider,
                    IPrincipalSystemPollSettingsBase pollSettings, CancellationToken token)
        {
            // Switching to the thread pool keeps downstream work off whatever thread raises
            // workflow state changes.
            var obsWorkflowActive = workflowActiveService.GetObservableIsPatientWorkflowActive().ObserveOn(schedulerProvider.ThreadPool);
            var obsTick = _PollAtInterval(schedulerProvider, token, pollSettings.PatientPollInterval);
            // CombineLatest emits nothing until both sources have produced a value, then emits on
            // every emission of either. The selector ignores both inputs and re-reads the current
            // state, so the value is fresh at emission time.
            return obsWorkflowActive.CombineLatest(obsTick, (isActive, tick) => workflowActiveService.IsPatientWorkflowActive());
        }
        
        public static IObservable<Unit> GenerateAltatecProcessExistsChangeTicks(ISchedulerProvider schedulerProvider, IAltatecPollSettings pollSettings, CancellationToken token, ISystemCalls systemCalls)
        {
            var helper = new AltatecDetectionHelper(systemCalls);
            return _GenerateProcessExistsChangeTicks(schedulerProvider, pollSettings, token, () =>
            {
                // Sorting the ids makes the snapshot independent of enumeration order, so the same
                // set of processes in a different order does not count as a change.
                var processes = helper.GetAltatecProcesses()
                    .Select(x => x.Id)
                    .OrderBySafe()
                    .ToImmutableList();
                var altatecRunningAndNotSignedIn = helper.IsAltatecRunningAndNotSignedIn();
                return new { processes, altatecRunningAndNotSignedIn };
            });
        }

        private static IObservable<Unit> _GenerateProcessExistsChangeTicks<T>(ISchedulerProvider schedulerProvider, IAltatecPollSettings pollSettings,
                    CancellationToken token, Func<T> fnGetProcessStateForChange)
        {
            // Each tick re-samples the state, and consecutive equal snapshots are collapsed by a
            // property-wise comparison. Skip(1) drops the first snapshot that passes, so the
            // starting baseline produces no tick and only later changes do.
            return _PollAtInterval(schedulerProvider, token, pollSettings.ProcessPollInterval)
                        .Select(_ => fnGetProcessStateForChange())
                        .WithInitialValue(fnGetProcessStateForChange, $"{nameof(_GenerateProcessExistsChangeTicks)}")
                        .DistinctUntilChangedByDeepPropertyWiseComparison()
                        .Skip(1)
                        .ToObsUnit(withInitialValue: false);
        }

        private static IObservable<Unit> _PollAtInterval(ISchedulerProvider schedulerProvider, CancellationToken token, TimeSpan interval)
        {
            return schedulerProvider.ThreadPool
                            .GenerateAtIntervalFixed(interval, _ => !token.IsCancellationRequested, _ => Unit.Instance);
        }
    }
}
