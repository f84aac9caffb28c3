using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.ExternalEmail.ContactCard;

// To give us a parameterless way of creating any icons we need - Inject into all places would work, but is more noisy
public interface IContactCardViewModelForDesigner : IContactCardViewModel
{
    /// <summary>
    /// Used by the designer; exposes the card commands and icons without injection.
    /// </summary>
    System.Windows.Input.ICommand SelectContactCommand { get; }

    System.Windows.Media.ImageSource SelectButtonIcon { get; }

    valviRel.UI.Shared.Components.Buttons.ILinkButtonViewModel BackButtonViewModel { get; }

    System.Windows.Input.ICommand HideContactCommand { get; }

    System.Windows.Input.ICommand ClickEditDetailsMenuItemCommand { get; }

    System.Windows.Input.ICommand ClickEditDropdownCommand { get; }

    System.Windows.Input.ICommand ReportContactCommand { get; }

    /// <summary>
    /// Both activity flags are true only while activity is loading.
    /// </summary>
    bool HasActivity { get; }

    bool IsLoadingActivity { get; }
}

/// <summary>
/// Contract for a contact card.
/// </summary>
public interface IContactCardViewModel
{
    EmailContact Contact { get; }

    /// <summary>
    /// Extra details for Contact, held separately from the contact itself.
    /// </summary>
    EmailContactMetadata ContactMetadata { get; }

    /// <summary>
    /// Swaps the card to show the given contact.
    /// </summary>
    void ShowContact(EmailContact contact);
}
