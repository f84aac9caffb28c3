/*
 * Immutable snapshot of two install flags: whether the chain is installed and whether the
 * machine-level updater is installed.
 */
namespace valviRel.Updater.Services
{
    public class InstallState
    {
        public InstallState(bool chainInstalled, bool machineUpdaterInstalled)
        {
            ChainInstalled = chainInstalled;
            MachineUpdaterInstalled = machineUpdaterInstalled;
        }
        
        public bool ChainInstalled { get; }
        public bool MachineUpdaterInstalled { get; }
    }
}
