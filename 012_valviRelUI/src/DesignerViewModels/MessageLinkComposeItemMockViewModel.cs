/*
 * Represents one patient information link in the compose list at design time. Only Entity and
 * IsItem are set. Both commands and ItemUrl are null, and the remaining flags are false, so the
 * item is neither selected, a placeholder nor a section title.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared.Components.Forms;
using System.Windows.Input;

namespace valviRel.UI.DesignerViewModels
{
    public class MessageLinkComposeItemMockViewModel : IMessageLinkComposeItemViewModel
    {
        public PatientInformationLink Entity { get; } = new PatientInformationLink("Weird illness", "wwww.google.com");

        public ICommand Command { get; }
        public bool IsSectionTitle { get; }
        public bool IsPlaceholder { get; }
        public string ItemUrl { get; }
        public ICommand PreviewCommand { get; }
        public bool IsSelected { get; }
        public bool IsItem { get; } = true;
    }
}
