/*
 * Abstract base for items with a description, defaulting to enabled and a Night title brush.
 */
using System.Windows.Media;

namespace valviRel.UI.Shared
{
    public abstract class DescribedItem : ItemWithIsEnabled
    {
        public abstract string Description { get; }

        public virtual Brush TitleBrush => BrushesHelper.GreyScale.Night;
    }
}
