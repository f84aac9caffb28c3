/*
 * Supplies the screen-grab service instance that callers should use.
 */
namespace valviRel.UI
{
    public interface IScreenGrabServiceFactory
    {
        IScreenGrabService GetService();
    }
}
