/*
 * Immutable counter tied to one version and machine pair; nothing changes in place, and
 * WithIncrementedCount returns a new instance instead.
 */
using System;

namespace valviRel.ServiceLayer.Entities
{
    public class VersionCount
    {
        public VersionCount(Version version, int count, string machineId)
        {
            Version = version;
            Count = count;
            MachineId = machineId;
        }

        public Version Version { get; }
        public int Count { get; }
        public string MachineId { get; }

        public int CountFor(Version version, string machineId)
        {
            // Version equality uses the System.Version operator, which compares values, so a count
            // is returned only when both the version and the machine match.
            return Version == version && MachineId == machineId ? Count : 0;
        }
        
        public VersionCount WithIncrementedCount(Version version, string machineId)
        {
            // Example: for version 2.1 on machine m1 with count 3, incrementing 2.1 on m1 gives 4,
            // while 2.2 on m1 starts again at 1 for the new pair.
            return new VersionCount
                (
                version,
                Version == version && MachineId == machineId ? Count + 1 : 1, 
                machineId
                );
        }
    }
}
