/*
 * Binding contract for a contact directory list. Contacts come through a WPF ListCollectionView,
 * which lets the view sort and filter without replacing the collection. Clicks pass the chosen
 * EmailContact to ContactClickedCommand, and the remaining members supply header and empty-state
 * text, spinner visibility and the select-email button.
 */
using System.Windows.Data;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.ExternalEmail;

public interface IDirectoryViewModel
{
    string NoContactsMessage { get; }

    string ResultsHeaderInfo { get; }

    ListCollectionView ContactsListView { get; }

    RelayCommand<EmailContact> ContactClickedCommand { get; }

    string SelectEmailButtonText { get; }

    bool ShowSelectEmailButton { get; }

    bool ShowSpinner { get; }

    // Send to non service subscriber
    RelayCommand NonContactSelected { get; }

    // Choose nominated pharmacy
    RelayCommand OnFooterClickCommand { get; }

    string ResultsHeaderTitle { get; }
}
