/*
 * Holds an immutable, ordered snapshot of running principal-system processes as tuples of id,
 * start time and window title. FromProcessInfos gives back the shared NoneRunning instance for
 * empty input, and AreSameInstanceIds lets callers compare two snapshots.
 */
using valviRel.Domain;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;

namespace valviRel.SystemProvider
{
    public class PrincipalSystemInstances : IPrincipalSystemInstances
    {
        public static IPrincipalSystemInstances NoneRunning { get; } = new PrincipalSystemInstances(ImmutableArray<(int id, DateTime? StartTime, string windowTitle)>.Empty);

        public static IPrincipalSystemInstances FromProcessInfos(IEnumerable<ProcessInfo> processInfos)
        {
            var filteredProcesses = processInfos.Select(x => (x.Id, x.StartTime, x.MainWindowTitle)).ToImmutableList();
            if (!filteredProcesses.Any())
            {
                return NoneRunning;
            }

            var instances = new PrincipalSystemInstances(
                filteredProcesses
                    .OrderBySafe(x => x.StartTime ?? DateTime.MaxValue)
                    .ThenBySafe(x => x.Id)
                    .ToImmutableArray());

            return instances;
        }

        private PrincipalSystemInstances(ImmutableArray<(int Id, DateTime? StartTime, string MainWindowTitle)> processes)
        {
            Processes = processes;
        }

        /// <summary>
        /// Compares the whole tuples element by element and in order, so a changed start time or
        /// title also makes two snapshots differ.
        /// </summary>
        public bool AreSameInstanceIds(IPrincipalSystemInstances instances) => Processes.SequenceEqual(instances.Processes);

        public ImmutableArray<(int ProcessId, DateTime? StartTime, string FileName)> Processes { get; }
    }
}
