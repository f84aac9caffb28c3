/*
 * Base type whose IsEnabled is true unless a subclass overrides it.
 */
namespace valviRel.UI.Shared
{
    public abstract class ItemWithIsEnabled
    {
        public virtual bool IsEnabled { get; } = true;
    }
}
