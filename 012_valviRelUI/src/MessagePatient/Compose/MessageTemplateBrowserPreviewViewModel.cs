using System.Collections.Immutable;
using System.Linq;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.MessagePatient.Compose;

/// <summary>
/// The preview of the template chosen in the template browser: one part per message the template
/// sends, with the codes the template carries. The Florey upgrade shows for a template that needs
/// the paid tier.
/// </summary>
public class MessageTemplateBrowserPreviewViewModel : IMessageTemplateBrowserPreviewViewModel
{
    /// <summary>
    /// One message of the preview: its text, the days it waits after the first, its place among
    /// the template's messages, and where the template came from.
    /// </summary>
    public class TemplateContent
    {
        public TemplateContent(string message, int? delayDays, int number, int count, MessageTemplate.MessageTemplateSource source)
        {
            Message = message;
            DelayDays = delayDays;
            Number = number;
            Count = count;
            Source = source;
        }

        public string Message { get; }
        public int? DelayDays { get; }
        public int Number { get; }
        public int Count { get; }
        public MessageTemplate.MessageTemplateSource Source { get; }
    }

    public MessageTemplateBrowserPreviewViewModel(ICommand upgradeToFloreyCommand, ImmutableArray<TemplatePreview> previews, MessageTemplate template)
    {
        UpgradeToFloreyCommand = upgradeToFloreyCommand;
        TemplateId = template.Id;
        TemplateTitle = template.Title;
        ShowFloreyUpgrade = template.FloreyAvailabilityState == FloreyTemplate.FloreyAvailabilityState.PlusUpgradeRequired;
        TemplatePreviewContent = previews.Select((x, i) => new TemplateContent(x.Message, x.DelayDays, i + 1, previews.Length, template.Source)).ToImmutableArray();
        CodeDescriptions = previews.SelectMany(x => x.CodeDescriptions.IsDefault ? Enumerable.Empty<string>() : x.CodeDescriptions).Distinct().ToImmutableArray();
    }

    public bool ShowFloreyUpgrade { get; }
    public string TemplateId { get; }
    public ImmutableArray<TemplateContent> TemplatePreviewContent { get; }
    public string TemplateTitle { get; }
    public ICommand UpgradeToFloreyCommand { get; }
    public ImmutableArray<string> CodeDescriptions { get; }
}
