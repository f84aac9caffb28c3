/*
 * Pairs a file path with an immutable list of ProcessInfo records for that file.
 */
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions
{
    public class LockedFileInfo
    {
        public LockedFileInfo(string filePath, ImmutableArray<ProcessInfo> processInfos)
        {
            FilePath = filePath;
            ProcessInfos = processInfos;
        }

        public string FilePath { get; }
        public ImmutableArray<ProcessInfo> ProcessInfos { get; }
    }
}
