/*
 * One row in the template picker. The IsHeading, IsSectionTitle, IsItem and IsPlaceholder flags
 * tell the view how to draw the row. IsEnabled and AppearsDisabled are separate members, and the
 * row also carries an id, a description, an icon with its background brush, a main command and a
 * preview-icon command.
 */
using valviRel.UI.Shared;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

namespace valviRel.UI.MessagePatient.Compose
{
    public interface IMessageTemplateComposeItemViewModel
    {
        bool AppearsDisabled { get; }
        ICommand Command { get; }
        string Description { get; }
        bool IsEnabled { get; }
        bool IsHeading { get; }
        bool IsItem { get; }
        bool IsPlaceholder { get; }
        bool IsSectionTitle { get; }
        string ItemId { get; }
        ICommand PreviewIconCommand { get; }
        SolidColorBrush TemplateIconBackground { get; }
        ImageSource TemplateTypeIcon { get; }
    }
}
