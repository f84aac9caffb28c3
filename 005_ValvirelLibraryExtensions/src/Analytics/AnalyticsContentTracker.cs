/*
 * Records user actions in the content area as analytics events, each under the "Content" context
 * passed to the base. Public methods either send a predefined event with properties, or name the
 * action by a verb and noun. Each returns the tracker that the base _Track call gives back.
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsContentTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsContentTracker(IAnalyticsTracker tracker) : base(tracker, "Content") { }

        public IAnalyticsTracker TrackClickedSyneNorSearch(int itemsInDropdown) =>
            _Track(Events.ClickedContentSearchOnToolbar, AnalyticsProperties.Empty
                .AddProperty("ItemsInDropDown", itemsInDropdown));

        public IAnalyticsTracker TrackTypedInSyneNor() => _Track(Events.TypedInSyneNorSearchBar);

        public IAnalyticsTracker TrackOpenedCard(string cardTitle) => _TrackCard("Opened", cardTitle);

        public IAnalyticsTracker TrackPreviewedCard(string cardTitle) => _TrackCard("Previewed", cardTitle);

        public IAnalyticsTracker TrackStartedCreateCard(string cardTitle, string buttonClicked) => _Track(
            Events.StartedCreateCard,
            AnalyticsProperties.Empty
                .AddProperty("Card", cardTitle)
                .AddProperty("Button clicked", buttonClicked)
        );

        public IAnalyticsTracker TrackStartedEditCard(string cardTitle, string buttonClicked) => _Track(
            Events.StartedEditCard,
            AnalyticsProperties.Empty
                .AddProperty("Card", cardTitle)
                .AddProperty("Button clicked", buttonClicked)
        );

        public IAnalyticsTracker TrackStartedDeleteCard(string cardTitle) => _TrackCard("Started Delete", cardTitle);

        public IAnalyticsTracker TrackPreviewedHistoricCard(string cardTitle) =>
            _TrackCard("Previewed", cardTitle, "Historic Card");

        private IAnalyticsTracker _TrackCard(string verb) => _Track(verb, "Card");

        /// <summary>
        /// Builds the verb-and-noun event and attaches the card title as the Card property. The
        /// noun defaults to Card, and TrackPreviewedHistoricCard overrides it with Historic Card,
        /// so both methods share the Previewed verb.
        /// </summary>
        private IAnalyticsTracker _TrackCard(string verb, string cardTitle, string noun = "Card") =>
            _Track(verb, noun, AnalyticsProperties.Empty.AddProperty("Card", cardTitle));
    }
}
