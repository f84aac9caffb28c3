using System;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Components;
using valviRel.UI.Shared.Components.Forms;

namespace valviRel.UI.ExternalEmail;

/// <summary>
/// Email address box that opens a directory pop-over; disposable, so the owner must dispose it.
/// </summary>
public interface IEmailAddressBoxWithDirectoryPopOverViewModel : IDisposable
{
    //Required from the parent as there is events etc pulling create contact views
    string Text { get; set; }

    bool InErrorState { get; set; }

    bool PickedContactFromDirectory { get; set; }

    /// <summary>
    /// Records how many filtered results were showing when a contact was picked.
    /// </summary>
    int FilteredContactsCountWhenContactSelected { get; set; }

    int TotalContactsCount { get; }

    /* public so that we can
     * hook it up to the programmatic loading of contact cards from the scanner
     */
    RelayCommand<EmailContact> ContactClickedCommand { get; }

    /// <summary>
    /// Looks up a directory contact by email address.
    /// </summary>
    EmailContact TryGetDirectoryContact(string emailAddress);

    /// <summary>
    /// The contact picked from the directory, if any.
    /// </summary>
    EmailContact SelectedContact { get; }

    /// <summary>
    /// Clears the typed text, leaving other state to the implementation.
    /// </summary>
    void ClearTextBox();

    ITextBoxViewModel TextBox { get; }

    IPopOverViewModel PopOver { get; }
}
