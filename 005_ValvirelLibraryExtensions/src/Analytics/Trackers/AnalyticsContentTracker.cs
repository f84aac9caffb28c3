/*
 * Records user interactions with the SyneNor content search, the toolbar button and content cards,
 * building an event with a property set in each public method and handing both to the _Track
 * methods of AnalyticsTrackerWithContextBase. The constructor passes the given tracker and the
 * context name "Content" to that base. The card events share one helper that attaches the card
 * title.
 */
using Valvirel.Library.Extensions.Analytics.Trackers;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{
    public class AnalyticsContentTracker : AnalyticsTrackerWithContextBase
    {
        public AnalyticsContentTracker(IAnalyticsTracker tracker) : base(tracker, "Content")
        {
        }

        /// <summary>
        /// The dropdown item count goes under the literal key "ItemsInDropDown" on an otherwise
        /// empty property set.
        /// </summary>
        public IAnalyticsTracker TrackClickedSyneNorSearch(int itemsInDropdown)
            => _Track(Events.ClickedContentSearchOnToolbar,
                AnalyticsProperties.Empty.AddProperty("ItemsInDropDown", itemsInDropdown));

        /// <summary>
        /// Builds a desktop click event on the toolbar option button, with global properties for a
        /// healthcare professional whose login status follows isLoggedIn, so false yields
        /// NotLoggedIn. The toolbar option is always recorded as "SyneNor". Unlike its neighbours
        /// this method returns nothing, and it passes scope All.
        /// </summary>
        public void TrackClickedSyneNorToolbarButton(bool isMedicalRecordPatientSelected, bool isLoggedIn, bool isRedesignedToolbar)
            => _Track(
                UserAnalyticsEvent.CreateForDesktop(EventObjectName.ToolbarOption, EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties.CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, isLoggedIn ? EventUserLoggedInStatus.LoggedIn: EventUserLoggedInStatus.NotLoggedIn)
                    .AddProperty(Properties.PatientSelected, isMedicalRecordPatientSelected)
                    .AddProperty(Properties.IsRedesignedToolbar, isRedesignedToolbar)
                    .AddProperty(Properties.ToolbarOption, "SyneNor"),
                AnalyticsTrackerScope.All
            );

        public IAnalyticsTracker TrackTypedInSyneNor()
            => _Track(Events.TypedInSyneNorSearchBar);

        public IAnalyticsTracker TrackOpenedCard(string cardTitle)
            => _TrackCard("Opened", cardTitle);

        public IAnalyticsTracker TrackPreviewedCard(string cardTitle)
            => _TrackCard("Previewed", cardTitle);

        /// <summary>
        /// Create and edit events carry both the card title and the clicked button label, so they
        /// build their properties here instead of going through the card helper.
        /// </summary>
        public IAnalyticsTracker TrackStartedCreateCard(string cardTitle, string buttonClicked)
            => _Track(Events.StartedCreateCard,
                AnalyticsProperties.Empty.AddProperty("Card", cardTitle).AddProperty("Button clicked", buttonClicked));

        public IAnalyticsTracker TrackStartedEditCard(string cardTitle, string buttonClicked)
            => _Track(Events.StartedEditCard,
                AnalyticsProperties.Empty.AddProperty("Card", cardTitle).AddProperty("Button clicked", buttonClicked));

        public IAnalyticsTracker TrackStartedDeleteCard(string cardTitle)
            => _TrackCard("Started Delete", cardTitle);

        /// <summary>
        /// Reuses the card helper with a different noun, so the event is formed from "Previewed"
        /// and "Historic Card" rather than "Card".
        /// </summary>
        public IAnalyticsTracker TrackPreviewedHistoricCard(string cardTitle)
            => _TrackCard("Previewed", cardTitle, noun: "Historic Card");

        private IAnalyticsTracker _TrackCard(string verb)
            => _Track(verb, noun: "Card");

        /// <summary>
        /// Passes verb and noun separately to _Track and puts the title under the key "Card". For
        /// example, TrackStartedDeleteCard sends verb "Started Delete" with the default noun
        /// "Card".
        /// </summary>
        private IAnalyticsTracker _TrackCard(string verb, string cardTitle, string noun = "Card")
            => _Track(verb, noun, AnalyticsProperties.Empty.AddProperty("Card", cardTitle));
    }
}
