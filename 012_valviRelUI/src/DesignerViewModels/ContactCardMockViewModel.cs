/*
 * Implements IContactCardViewModelForDesigner on top of ViewModelBase, using mock contact data and
 * a back link button. ShowContact does nothing, so the contact set at construction is the only one
 * shown.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ExternalEmail.ContactCard;
using valviRel.UI.Shared.Components.Buttons;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.DesignerViewModels
{
    public class ContactCardMockViewModel : ViewModelBase, IContactCardViewModelForDesigner
    {
        public void ShowContact(EmailContact contact)
        {
        }

        /// <summary>
        /// None of the five commands is initialized, so each is null.
        /// </summary>
        public ICommand SelectContactCommand { get; }
        public ICommand HideContactCommand { get; }
        public ICommand ClickEditDropdownCommand { get; }
        public ICommand ReportContactCommand { get; }
        public ICommand ClickEditDetailsMenuItemCommand { get; }

        /// <summary>
        /// Contact and metadata come from their mock types and are created once for each instance.
        /// </summary>
        public EmailContact Contact { get; } = new EmailContactMock();
        public EmailContactMetadata ContactMetadata { get; } = new EmailContactMetadataMock();

        public ImageSource SelectButtonIcon { get; } = SvgIconsHelper.GetIcon("Line.Mail", BrushesHelper.GreyScale.White);
        /// <summary>
        /// HasActivity and IsLoadingActivity read false.
        /// </summary>
        public bool HasActivity { get; }
        public bool IsLoadingActivity { get; }

        /// <summary>
        /// The back button runs Actions.Empty and draws a left arrow.
        /// </summary>
        public ILinkButtonViewModel BackButtonViewModel { get; } = new LinkButtonViewModel(
            text: "Back",
            linkCommand: Actions.Empty,
            iconType: LinkButtonViewModel.IconType.LeftArrow);
    }
}
