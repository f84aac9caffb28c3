using valviRel.ServiceLayer.Entities;
using valviRel.UI.ExternalEmail.ContactCard;
namespace valviRel.UI.ExternalEmail;

/// <summary>
/// Contract for editing a directory contact's details.
/// </summary>
public interface IUpdateContactDetailsViewModel
{
    /// <summary>
    /// The contact as it was before editing; Contact holds the edits.
    /// </summary>
    EmailContact OriginalContact { get; }

    /* Specialisation - we call into the GP Updates contact endpoint, models only the fields which are editable in this card.
     * Maybe.Milestone - more complex version - directory:
     * a) Fires to a different API endpoint
     * b) has the cooresponding 'My Updates' entry set to deleted, so doesn't show in My Updates / no contact card to edit (just the directory)
     * Maybe.Goal - allows fixing incorrectly typed (but known) organisation etc.
     */
    SimpleEditableContact Contact { get; }

    /// <summary>
    /// Saves Contact; Cancel leaves OriginalContact unchanged.
    /// </summary>
    AsyncRelayCommand SaveCommand { get; }

    RelayCommand CancelCommand { get; }
}
