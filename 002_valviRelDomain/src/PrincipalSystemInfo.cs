/*
 * Pairs a principal system type with its running processes, both stored unchanged.
 */
namespace valviRel.Domain
{
    public class PrincipalSystemInfo
    {
        public PrincipalSystemInfo(PrincipalSystemType type, IPrincipalSystemInstances runningProcesses)
        {
            Type = type;
            RunningProcesses = runningProcesses;
        }

        public PrincipalSystemType Type { get; }
        public IPrincipalSystemInstances RunningProcesses { get; }
    }
}
