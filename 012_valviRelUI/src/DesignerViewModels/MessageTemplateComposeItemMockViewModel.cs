/*
 * Represents one enabled template entry in the compose list at design time. It has a description,
 * a Purple10 icon background and an open-window icon drawn in the primary blue.
 */
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared.Components.Forms;
using Valvirel.Library.Extensions;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.DesignerViewModels
{
    public class MessageTemplateComposeItemMockViewModel : IMessageTemplateComposeItemViewModel
    {
        /// <summary>
        /// These seven members keep their defaults. The two commands and ItemId are null, and the
        /// four flags are false, so the item does not appear disabled and is not a heading, a
        /// placeholder or a section title.
        /// </summary>
        public bool AppearsDisabled { get; }
        public ICommand Command { get; }
        public bool IsHeading { get; }
        public bool IsPlaceholder { get; }
        public bool IsSectionTitle { get; }
        public string ItemId { get; }
        public ICommand PreviewIconCommand { get; }
        public string Description { get; } = "A nice big description of the template item goes here";
        public bool IsEnabled { get; } = true;
        public bool IsItem { get; } = true;

        public SolidColorBrush TemplateIconBackground { get; } = BrushesHelper.Purple10;

        public ImageSource TemplateTypeIcon { get; } = SvgIconsHelper.GetIcon("Line.Open-window", BrushesHelper.PrimaryBlue);
    }
}
