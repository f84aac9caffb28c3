using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// A running copy of this program: where it runs from, its file version and its launch
    /// arguments (each null when it could not be read).
    /// </summary>
    public class RelatedProcess
    {
        public RelatedProcess(string filePath, Version fileVersion, string commandLineArgs, ProcessInfo processInfo)
        {
            FilePath = filePath;
            FileVersion = fileVersion;
            CommandLineArgs = commandLineArgs;
            ProcessInfo = processInfo;
        }

        public string FilePath { get; }
        public Version FileVersion { get; }
        public string CommandLineArgs { get; }
        public ProcessInfo ProcessInfo { get; }
    }

    /// <summary>
    /// The current process and the other running copies of the same program.
    /// </summary>
    public class RelatedProcesses
    {
        public RelatedProcesses(RelatedProcess currentProcess, ImmutableArray<RelatedProcess> otherInstances)
        {
            CurrentProcess = currentProcess;
            OtherInstances = otherInstances;
        }

        public RelatedProcess CurrentProcess { get; }
        public ImmutableArray<RelatedProcess> OtherInstances { get; }
    }
}
