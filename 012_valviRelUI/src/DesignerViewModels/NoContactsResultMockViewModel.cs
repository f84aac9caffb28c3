/*
 * Design-time no-results message whose two texts are fixed strings, while its two commands are
 * never assigned and stay null.
 */
using valviRel.Shared.DataTypes;
using valviRel.UI.ContactBrowser;

namespace valviRel.UI.DesignerViewModels
{
    public class NoContactsResultMockViewModel : INoContactsResultViewModel
    {
        public string NoResultsMessage { get; } = "No results found for \"DoraExploradora@nhs.net\"";
        public string EmailContactButtonText { get; } = "Email \"DoraExploradora@nhs.net\"";
        public AsyncRelayCommand AddContactCommand { get; }
        public RelayCommand EmailContactCommand { get; }
    }
}
