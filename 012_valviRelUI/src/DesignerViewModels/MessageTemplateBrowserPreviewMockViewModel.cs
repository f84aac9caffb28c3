/*
 * Fills the template preview at design time with two content entries, one code description and a
 * title, and shows the Florey upgrade offer. HideIfComingSoon stays false and
 * UpgradeToFloreyCommand stays null, so the upgrade offer has no command bound.
 */
using valviRel.UI.ExternalEmail;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared.Components.Forms;
using System.Collections.Immutable;
using System.Windows.Input;
using static valviRel.UI.MessagePatient.Compose.MessageTemplateBrowserPreviewViewModel;

namespace valviRel.UI.DesignerViewModels
{
    public class MessageTemplateBrowserPreviewMockViewModel : IMessageTemplateBrowserPreviewViewModel
    {
        public bool ShowFloreyUpgrade { get; } = true;

        public bool HideIfComingSoon { get; }

        public ICommand UpgradeToFloreyCommand { get; }

        public string TemplateId { get; } = string.Empty;

        /// <summary>
        /// The first entry uses MessageTemplateSource.Unknown and the second uses
        /// MiscellaneousResult. Each entry passes its own three integers, which are used as they
        /// stand.
        /// </summary>
        public ImmutableArray<TemplateContent> TemplatePreviewContent { get; } = ImmutableArray.Create(new TemplateContent("Template body goes here", 1, 1, 3, ServiceLayer.Entities.MessageTemplate.MessageTemplateSource.Unknown), new TemplateContent("Template body 2 goes here", 2, 2, 2, ServiceLayer.Entities.MessageTemplate.MessageTemplateSource.MiscellaneousResult));

        public ImmutableArray<string> CodeDescriptions { get; } = ImmutableArray.Create("Code");

        public string TemplateTitle { get; } = "This is a template title";
    }
}
