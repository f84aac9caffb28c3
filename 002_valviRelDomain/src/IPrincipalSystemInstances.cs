/*
 * Lists running principal-system processes, each with an id, an optional start time and a file
 * name, and compares two such sets by instance ids.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.Domain
{
    public interface IPrincipalSystemInstances
    {
        ImmutableArray<(int ProcessId, DateTime? StartTime, string FileName)> Processes { get; }
        bool AreSameInstanceIds(IPrincipalSystemInstances instances);
    }
}
