/*
 * Supplies fixed data for the link selector view at design time: a short list of section titles
 * and links, one of them preselected, with the search box and the selected-link area both switched
 * on. Nothing reacts to input, and setting Text or SelectedLink only stores the value.
 */
using valviRel.UI.Behaviours;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared;
using System.Collections.Immutable;

namespace valviRel.UI.DesignerViewModels
{
    public class MessagePatientLinkSelectorMockViewModel : IMessagePatientConditionSelectorViewModel
    {
        public bool ShowSearchBox { get; } = true;
        public ButtonViewModel AttachLinkButton { get; } = new ButtonViewModel(text: "Attach Link");
        public ButtonViewModel CancelButton { get; } = new ButtonViewModel(text: "Cancel");
        /// <summary>
        /// Static, so every instance writes the same field, and each constructor call replaces it
        /// with a fresh array of the same six items.
        /// </summary>
        private static ImmutableArray<MessageLinkComposeItemViewModel> _links = ImmutableArray<MessageLinkComposeItemViewModel>.Empty;
        public bool ShowSelectedLink { get; } = true;
        /// <summary>
        /// The initializer copies whatever _links holds before the constructor body runs, which is
        /// Empty for the first instance. The constructor assigns PossibleLinks again once the list
        /// is built.
        /// </summary>
        public ImmutableArray<MessageLinkComposeItemViewModel> PossibleLinks { get; } = _links;
        public string Text { get; set; } = "Search text";

        public MessagePatientLinkSelectorMockViewModel()
        {
            AutoComplete = null;
            _links = new[] {
                MessageLinkComposeItemViewModel.CreateSectionTitle("A"),
                MessageLinkComposeItemViewModel.CreateLinkItem(title: "A nasty illness", url: "www.google.com"),
                MessageLinkComposeItemViewModel.CreateLinkItem(title: "A very very long name which keeps givin", url: "www.google.com"),
                MessageLinkComposeItemViewModel.CreateLinkItem(title: "a short", url: "www.google.com"),
                MessageLinkComposeItemViewModel.CreateSectionTitle("B"),
                MessageLinkComposeItemViewModel.CreateLinkItem(title: "beginning with B", url: "www.google.com")
            }.ToImmutableArray();

            // Index 1 is the first real link, "A nasty illness", because index 0 is the section
            // title "A".
            SelectedLink = _links[1];
            PreviewLink = new ButtonViewModel(isGhosted: true, text: "Link");
            PossibleLinks = _links;
        }
        public LinkSelectorAutoCompleteTextBoxViewModel AutoComplete { get; }
        public MessageLinkComposeItemViewModel SelectedLink { get; set; }
        public ButtonViewModel PreviewLink { get; }
        /// <summary>
        /// Never assigned, so it stays null.
        /// </summary>
        public MessageLinkComposeItemViewModel SelectedItem { get; }
    }
}
