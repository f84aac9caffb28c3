/*
 * Creates a chain desktop shortcut and deletes legacy desktop and startup icons.
 */
namespace valviRel.ServiceLayer.Interfaces
{
    public interface IShortcutService
    {
        void CreateChainDesktopIcon(string targetPath, string description, string arguments = null);
        void DeleteLegacyDesktopAndStartupIcons();
    }
}
