/*
 * Identifies a product: the current-user chain, current-user updater, machine updater, or None.
 */
namespace valviRel.Shared.Constants
{
    public enum ValvirelProduct
    {
        None,
        CurrentUserChain,
        CurrentUserUpdater,
        MachineUpdater,
    }
}
