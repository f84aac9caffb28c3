/*
 * Template preview contract: the template id and title, an immutable list of content blocks and
 * code descriptions, and a flag and command for upgrading to Florey.
 */
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.UI.Shared.Components.Buttons;
using Markdig.Wpf;

namespace valviRel.UI.MessagePatient.Compose;

public interface IMessageTemplateBrowserPreviewViewModel
{
    bool ShowFloreyUpgrade { get; }
    string TemplateId { get; }
    ImmutableArray<MessageTemplateBrowserPreviewViewModel.TemplateContent> TemplatePreviewContent { get; }
    string TemplateTitle { get; }
    ICommand UpgradeToFloreyCommand {get; }
    ImmutableArray<string> CodeDescriptions { get; }
}
