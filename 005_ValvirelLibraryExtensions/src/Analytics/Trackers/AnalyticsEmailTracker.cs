/*
 * Records analytics for the clinician messaging features: conversation lists and folders, patient
 * matching, the contact directory and contact cards, and composing and sending email. Each public
 * method builds an event and passes it, with a property bag, to the inherited _Track. Most events
 * are structured: an object name, object type and action from UserAnalyticsEvent, plus properties
 * started from DefaultProperties or CreateWithGlobalProperties. Many methods then send a second
 * event through a Legacy-named helper. That second event uses an Events constant or a verb and
 * noun pair, with string keys built on AnalyticsProperties.Empty. The only state this class reads
 * is the base's _context, which fills the ProductOrigin and AppOrigin values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Valvirel.Library.Extensions.Analytics.Trackers
{
    /// <summary>
    /// Every public method is stateless apart from the inherited context and tracker. Two of them
    /// return a value: TrackViewed and TrackSendEmailWithErrorAttachmentDialogChoice. The others
    /// send and return nothing. Where a method sends two events, the structured one always goes
    /// first and the Legacy-named one second.
    /// </summary>
    public class AnalyticsEmailTracker : AnalyticsTrackerWithContextBase
    {
        private const string _clinicianMessaging = "ClinicianMessaging";

        /// <summary>
        /// Both arguments go unchanged to the base constructor. The context string comes back as
        /// _context, and several methods record it as ProductOrigin or AppOrigin, so the same
        /// instance always reports the same origin.
        /// </summary>
        public AnalyticsEmailTracker(IAnalyticsTracker tracker, string context) : base(tracker, context) { }

        /// <summary>
        /// Runs the input through ToTitleCase and then RemoveAllWhitespace, in that order. Only the
        /// structured UseCase property in TrackClickedSpecificUseCase uses it. The Legacy-named
        /// use-case event gets the caller's raw string, so the two events can hold different
        /// spellings of one value.
        /// </summary>
        private static string _ApplyValueCasing(string input) => input.ToTitleCase().RemoveAllWhitespace();

        /// <summary>
        /// Reports the fetch of every clinician conversation as an Api/Load event. The two timings
        /// are recorded as raw doubles with no rounding. Callers decide what each span covers;
        /// ApiElapsedMs and TotalElapsedMs are separate keys, so swapping the arguments would
        /// mislabel the data without any error.
        /// </summary>
        public void TrackClinicianConversationsAllLoaded(bool successful, int conversationCount, double apiElapsedMs, double totalElapsedMs)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.ClinicianConversationsAllFetched, EventObjectType.Api, EventAction.Load);

            var props = DefaultProperties
                .AddProperty("Success", successful)
                .AddProperty("ConversationCount", conversationCount)
                .AddProperty("ApiElapsedMs", apiElapsedMs)
                .AddProperty("TotalElapsedMs", totalElapsedMs);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Reports one page of the conversation list with the filters that produced it. A cancelled
        /// load still sends an event, with WasCancelled beside Success. The null-conditional on
        /// updatedBefore sends null when no cursor was set. Otherwise the "O" round-trip format
        /// keeps the full offset, so the value can be parsed back exactly.
        /// </summary>
        public void TrackClinicianConversationsPageLoaded(bool successful, int conversationCount, string folderId, string subFolder, bool excludeRead, bool usingPatientFilter, bool hasPatient, int limit, DateTimeOffset? updatedBefore, double totalElapsedMs, bool wasCancelled)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.ClinicianConversationsPageFetched, EventObjectType.Api, EventAction.Load);

            var props = DefaultProperties
                .AddProperty("Success", successful)
                .AddProperty("ConversationCount", conversationCount)
                .AddProperty("FolderId", folderId)
                .AddProperty("SubFolder", subFolder)
                .AddProperty("ExcludeRead", excludeRead)
                .AddProperty("UsingPatientFilter", usingPatientFilter)
                .AddProperty("HasPatient", hasPatient)
                .AddProperty("Limit", limit)
                .AddProperty("UpdatedBefore", updatedBefore?.ToString("O"))
                .AddProperty("TotalElapsedMs", totalElapsedMs)
                .AddProperty("WasCancelled", wasCancelled);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Reports a single conversation fetch. The fromCache argument is stored under the key
        /// "Cached", not "FromCache". Anyone searching the data by the parameter name will not find
        /// it.
        /// </summary>
        public void TrackClinicianConversationLoaded(bool success, bool fromCache, double totalElapsedMs)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.ClinicianConversationFetched, EventObjectType.Api, EventAction.Load);

            var props = DefaultProperties
                .AddProperty("Success", success)
                .AddProperty("Cached", fromCache)
                .AddProperty("TotalElapsedMs", totalElapsedMs);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Tab click on a conversation folder. The folder name is recorded under the shared
        /// FolderName property key, so it lines up with the summary and action click events below.
        /// </summary>
        public void TrackClinicianConversationFolderClick(string folderName)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(EventObjectName.ClinicianConversationFolder, EventObjectType.Tab, EventAction.Click);

            var props = DefaultProperties.AddProperty(Properties.FolderName, folderName);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// The subfolder comes in as the base Enum type, so any enum can be passed. ToString
        /// records the member name, and a combination of flags values becomes a comma-separated
        /// list. A null subfolderName throws NullReferenceException while the properties are built,
        /// before _Track is reached, so no event is sent.
        /// </summary>
        public void TrackClinicianConversationSummaryClick(string clinicianConversationId, bool isMatched, string folderName, Enum subfolderName)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianConversationSummary,
                EventObjectType.ListItem,
                EventAction.Click
            );

            var props = DefaultProperties
                .AddProperty(Properties.ClinicianConversationId, clinicianConversationId)
                .AddProperty(Properties.IsMatched, isMatched)
                .AddProperty(Properties.FolderName, folderName)
                .AddProperty(Properties.SubFolderName, subfolderName.ToString());

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Same property set as the summary click, plus ActionSelected taken from the
        /// ConversationAction value's ToString. Both enum arguments are turned into strings here,
        /// and a null subFolderName throws before anything is tracked.
        /// </summary>
        public void TrackClinicianConversationActionClick(string clinicianConversationId, bool isMatched, string folderName, Enum subFolderName, AnalyticPropertyValue.ConversationAction actionSelected)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianConversationAction,
                EventObjectType.Button,
                EventAction.Click
            );

            var props = DefaultProperties
                .AddProperty(Properties.ClinicianConversationId, clinicianConversationId)
                .AddProperty(Properties.IsMatched, isMatched)
                .AddProperty(Properties.FolderName, folderName)
                .AddProperty(Properties.SubFolderName, subFolderName.ToString())
                .AddProperty(Properties.ActionSelected, actionSelected.ToString());

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Starts from CreateWithGlobalProperties rather than DefaultProperties. The user type and
        /// logged-in status are set explicitly and the leading integer is 2. errorReason goes
        /// through AddProperty as passed, so a null reason is handed on as null.
        /// </summary>
        public void TrackClinicianConversationAssignCompleteClick(string clinicianConversationId, bool includedNotes, string errorReason)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianConversationAssignComplete,
                EventObjectType.Button,
                EventAction.Click
            );

            var props = AnalyticsProperties
                .CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.ClinicianConversationId, clinicianConversationId)
                .AddProperty(Properties.IncludedNotes, includedNotes)
                .AddProperty(Properties.ErrorReason, errorReason);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Menu item click when an assignee is picked. The only extra property is the conversation
        /// id.
        /// </summary>
        public void TrackClinicianConversationAssigneeSelectClick(string clinicianConversationId)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianConversationAssigneeSelect,
                EventObjectType.MenuItem,
                EventAction.Click
            );

            var props = DefaultProperties.AddProperty(Properties.ClinicianConversationId, clinicianConversationId);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Uses the CreateForDesktop overload without an object type. The keys are literal strings:
        /// isFiltered is stored as "IsEnabled" and the second flag under the lower-case
        /// "hasCurrentPatient". Changing either string changes the property name that is sent.
        /// </summary>
        public void TrackClinicianConversationPatientFilterToggle(bool isFiltered, bool hasCurrentPatient)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianConversationPatientFilter,
                EventAction.Click
            );

            var props = DefaultProperties
                .AddProperty("IsEnabled", isFiltered)
                .AddProperty("hasCurrentPatient", hasCurrentPatient);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Same shape as the patient filter toggle, with only "IsEnabled". Both toggles report the
        /// state after the click as passed by the caller; nothing here reads the current filter
        /// state.
        /// </summary>
        public void TrackClinicianConversationUnreadFilterToggle(bool isFiltered)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianConversationUnreadFilter,
                EventAction.Click
            );

            var props = DefaultProperties.AddProperty("IsEnabled", isFiltered);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Server-side Update event for an externally opened message. There is no desktop session
        /// here, so the application user id is attached explicitly through the user-id helper,
        /// after the url id and the read time. The leading integer is 3.
        /// </summary>
        public void TrackClinicianConversationReadReceipt(string urlId, string applicationUserId, double readTimeMs)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForServer(
                EventObjectName.ClinicianMessageExternalOpen,
                EventAction.Update
            );

            var props = AnalyticsProperties
                .CreateWithGlobalProperties(3, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.UrlId, urlId)
                .AddProperty(Properties.ReadTimeMs, readTimeMs)
                .AddRudderStackUserId(applicationUserId);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Sends the structured add-contact Button click first, with ProductOrigin set from
        /// _context. It then sends the no-property Events.AddContactFlowStarted event through the
        /// Legacy-named helper.
        /// </summary>
        public void TrackAddContactFlowStarted()
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactAdd,
                    EventObjectType.Button,
                    EventAction.Click
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ProductOrigin, _context)
            );

            _TrackAddContactFlowStartedLegacy();
        }

        /// <summary>
        /// contactAlreadyExists is recorded in both events: under Properties.ContactAlreadyExists
        /// in the structured one, and under the literal "ContactAlreadyExists" key in the second
        /// one.
        /// </summary>
        public void TrackClickedContinueInAddContactFlow(bool contactAlreadyExists)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactAddContinue,
                    EventObjectType.Button,
                    EventAction.Click
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ContactAlreadyExists, contactAlreadyExists)
                    .AddProperty(Properties.ProductOrigin, _context)
            );

            _TrackClickedContinueInAddContactFlowLegeacy(contactAlreadyExists);
        }

        /// <summary>
        /// Cancel button in the add-contact flow. It mirrors TrackAddContactFlowStarted: the
        /// structured event carries only ProductOrigin, and the second event has null properties.
        /// </summary>
        public void TrackAddContactFlowCancelled()
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactAddCancel,
                    EventObjectType.Button,
                    EventAction.Click
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ProductOrigin, _context)
            );

            _TrackAddContactFlowCancelledLegacy();
        }

        /// <summary>
        /// The structured View event records all five flags. The second event receives only
        /// hasService and hasOrganisation; its helper names the second parameter hasInstitution but
        /// stores it as "Has Organisation". Keep the argument order, because both parameters are
        /// bool and a swap would compile.
        /// </summary>
        public void TrackViewedContactCard(string contactId, bool hasService, bool hasOrganisation, bool hasActivity, bool showActivity)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactCard,
                    EventObjectType.Tab,
                    EventAction.View
                ),
                AnalyticsProperties.CreateWithGlobalProperties(3, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ClinicianContactId, contactId)
                    .AddProperty(Properties.HasOrganisation, hasOrganisation)
                    .AddProperty(Properties.HasService, hasService)
                    .AddProperty(Properties.HasActivityContent, hasActivity)
                    .AddProperty(Properties.WithActivityTab, showActivity)
            );

            _TrackViewedContactCardLegacy(hasService, hasOrganisation);
        }

        /// <summary>
        /// Link click on contact details. It sends only the structured event, with no second event,
        /// unlike most other contact actions here.
        /// </summary>
        public void TrackContactDetailsClicked(string contactId)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactDetail,
                    EventObjectType.Link,
                    EventAction.Click
                ),
                DefaultProperties.AddProperty(Properties.ClinicianContactId, contactId)
            );
        }

        /// <summary>
        /// Records how the chosen contact matched the search: string length and word count, which
        /// fields matched, the contact's position, and suggestion counts and shares. The
        /// percentages are passed through unchecked, so whether 0.25 or 25 is sent depends on the
        /// caller. timeLoadingMs is stored as UiResponseTimeMs. directoryType appears only in the
        /// second event.
        /// </summary>
        public void TrackClinicianContactMenuItemClick(string contactId, int searchStringLength, int searchStringWordCount, bool exactEmailMatch, bool matchesDisplayName, bool matchesEmailAddress, bool matchesServiceName, bool matchesOrganisationName, int positionOfSelectedContactInResults, int numberOfSuggestedContacts, double suggestedContactsPercentageOfTotal, int numberOfSuggestedInstitutions, double suggestedInstitutionsPercentageOfTotal, string contactSourceType, string directoryType, double timeLoadingMs)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContact,
                    EventObjectType.MenuItem,
                    EventAction.Click
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(4, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ClinicianContactId, contactId)
                    .AddProperty(Properties.SearchStringLength, searchStringLength)
                    .AddProperty(Properties.SearchStringWordCount, searchStringWordCount)
                    .AddProperty(Properties.ExactEmailMatch, exactEmailMatch)
                    .AddProperty(Properties.MatchesDisplayName, matchesDisplayName)
                    .AddProperty(Properties.MatchesEmailAddress, matchesEmailAddress)
                    .AddProperty(Properties.MatchesServiceName, matchesServiceName)
                    .AddProperty(Properties.MatchesOrganisationName, matchesOrganisationName)
                    .AddProperty(Properties.PositionOfSelectedContactInResults, positionOfSelectedContactInResults)
                    .AddProperty(Properties.NumberOfSuggestedContacts, numberOfSuggestedContacts)
                    .AddProperty(Properties.SuggestedContactsPercentageOfTotal, suggestedContactsPercentageOfTotal)
                    .AddProperty(Properties.NumberOfSuggestedInstitutions, numberOfSuggestedInstitutions)
                    .AddProperty(Properties.SuggestedInstitutionsPercentageOfTotal,
                        suggestedInstitutionsPercentageOfTotal)
                    .AddProperty(Properties.SourceType, contactSourceType)
                    .AddProperty(Properties.UiResponseTimeMs, timeLoadingMs)
            );

            // Second event for the same click, built on AnalyticsProperties.Empty with literal
            // keys. contactId is renamed "ExternalEmailContactId" here, and contactSourceType is
            // repeated as "ContactSourceType".
            _Track(Events.EmailSelectedContact, AnalyticsProperties.Empty
                .AddProperty("ExternalEmailContactId", contactId)
                .AddProperty("ContactSourceType", contactSourceType)
                .AddProperty("DirectoryType", directoryType)
            );
        }

        /// <summary>
        /// Sends the same object name, type and action as TrackClinicianContactMenuItemClick, with
        /// a leading integer of 6. The suggestion count goes under CountSuggestedContacts instead
        /// of NumberOfSuggestedContacts, and there is no second event, so data from the two paths
        /// sits under different keys.
        /// </summary>
        public void TrackClinicianContactMenuItemClick_NationalDirectory(string contactId, int positionOfSelectedContactInResults, int numberOfSuggestedContacts, bool isRecentlyContacted)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContact,
                    EventObjectType.MenuItem,
                    EventAction.Click
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(6, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ClinicianContactId, contactId)
                    .AddProperty(Properties.PositionOfSelectedContactInResults, positionOfSelectedContactInResults)
                    .AddProperty(Properties.CountSuggestedContacts, numberOfSuggestedContacts)
                    .AddProperty(Properties.IsRecentlyContacted, isRecentlyContacted)
            );
        }

        /// <summary>
        /// WithNationalDirectory is always sent as true on this path, and AppOrigin comes from
        /// _context. The sibling TrackClinicianContactGetAllLoaded takes the flag as a parameter
        /// and sends no origin.
        /// </summary>
        public void TrackClinicianContactSearchAllLoaded(bool successful, double apiElapsedMs)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactSearchAllFetched,
                    EventObjectType.Api,
                    EventAction.Load
                ),
                DefaultProperties
                    .AddProperty("Success", successful)
                    .AddProperty("ApiElapsedMs", apiElapsedMs)
                    .AddProperty("WithNationalDirectory", true)
                    .AddProperty(Properties.AppOrigin, _context)
            );
        }

        /// <summary>
        /// Api/Load for the full contact list. The directory flag and the sortBy string are
        /// recorded exactly as passed.
        /// </summary>
        public void TrackClinicianContactGetAllLoaded(bool successful, double apiElapsedMs, bool withNationalDirectory, string sortBy)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactGetAllFetched,
                    EventObjectType.Api,
                    EventAction.Load
                ),
                DefaultProperties
                    .AddProperty("Success", successful)
                    .AddProperty("ApiElapsedMs", apiElapsedMs)
                    .AddProperty("WithNationalDirectory", withNationalDirectory)
                    .AddProperty("SortBy", sortBy)
            );
        }

        /// <summary>
        /// Structured edit click, then Events.EmailEditContactCard with null properties. Only the
        /// structured event identifies which contact was edited.
        /// </summary>
        public void TrackClinicianContactEdit(string contactId)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactEdit,
                    EventObjectType.Button,
                    EventAction.Click
                ),
                DefaultProperties.AddProperty(Properties.ClinicianContactId, contactId)
            );

            _Track(Events.EmailEditContactCard, null);
        }

        /// <summary>
        /// Marks the start of a card edit with a single structured event. Unlike
        /// TrackClinicianContactEdit, it sends no second event.
        /// </summary>
        public void TrackClinicanContactCardEdit(string contactId)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactCardEditStart,
                    EventObjectType.Button,
                    EventAction.Click
                ),
                DefaultProperties.AddProperty(Properties.ClinicianContactId, contactId)
            );
        }

        /// <summary>
        /// Menu item for editing the description. It is the structured event plus
        /// Events.EmailEditContactDescription with null properties, the same pattern as the detail
        /// edit below.
        /// </summary>
        public void TrackClinicianContactEditDescription(string contactId)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactEditDescription,
                    EventObjectType.MenuItem,
                    EventAction.Click
                ),
                DefaultProperties.AddProperty(Properties.ClinicianContactId, contactId)
            );

            _Track(Events.EmailEditContactDescription, null);
        }

        /// <summary>
        /// Mirrors TrackClinicianContactEditDescription, with the detail object name and
        /// Events.EmailEditContactDetails.
        /// </summary>
        public void TrackClinicianContactEditDetail(string contactId)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactEditDetail,
                    EventObjectType.MenuItem,
                    EventAction.Click
                ),
                DefaultProperties.AddProperty(Properties.ClinicianContactId, contactId)
            );

            _Track(Events.EmailEditContactDetails, null);
        }

        /// <summary>
        /// The structured event carries the contact id and ProductOrigin. The second event,
        /// Events.EmailClickedReportInvalidEmail, repeats the id under the literal "ContactId" key,
        /// so both events can be joined on the contact.
        /// </summary>
        public void TrackClinicianContactEditInvalid(string contactId)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactEditInvalid,
                    EventObjectType.MenuItem,
                    EventAction.Click
                ),
                AnalyticsProperties.CreateWithGlobalProperties(
                        2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ClinicianContactId, contactId)
                    .AddProperty(Properties.ProductOrigin, _context)
            );

            _Track(Events.EmailClickedReportInvalidEmail,
                AnalyticsProperties.Empty.AddProperty("ContactId", contactId));
        }

        /// <summary>
        /// The structured event has only the contact id. service and notesLength appear only in the
        /// second event, as "Service" and "Characters in notes", so removing that event would drop
        /// them from tracking.
        /// </summary>
        public void TrackClinicianContactEditDelete(string contactId, string service, int notesLength)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactEditDelete,
                    EventObjectType.MenuItem,
                    EventAction.Click
                ),
                DefaultProperties.AddProperty(Properties.ClinicianContactId, contactId)
            );

            _Track(Events.EmailHideContactCard, AnalyticsProperties.Empty
                .AddProperty("Service", service)
                .AddProperty("Characters in notes", notesLength));
        }

        /// <summary>
        /// Maps every flag onto the structured event. isExistingContact is stored as
        /// ContactAlreadyExists, and ProductOrigin comes from _context. The second event carries
        /// only six of them, under spaced literal keys. contactId, hasDisplayName, postMessageSend,
        /// isExistingContact and the phone and website changes reach only the structured event.
        /// </summary>
        public void TrackClinicianContactEditSave(
            bool isExistingContact,
            string contactId,
            bool hasService,
            bool serviceChanged,
            bool hasOrganisation,
            bool organisationChanged,
            bool hasDisplayName,
            bool displayNameChanged,
            bool notesChanged,
            bool postMessageSend,
            bool phoneNumberChanged,
            bool websiteUrlChanged
        )
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactEditSave,
                    EventObjectType.Button,
                    EventAction.Click
                ),
                AnalyticsProperties.CreateWithGlobalProperties(
                        3, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ClinicianContactId, contactId)
                    .AddProperty(Properties.ServiceChanged, serviceChanged)
                    .AddProperty(Properties.HasService, hasService)
                    .AddProperty(Properties.DisplayNameChanged, displayNameChanged)
                    .AddProperty(Properties.HasDisplayName, hasDisplayName)
                    .AddProperty(Properties.NotesChanged, notesChanged)
                    .AddProperty(Properties.OrganisationChanged, organisationChanged)
                    .AddProperty(Properties.HasOrganisation, hasOrganisation)
                    .AddProperty(Properties.PostMessageSend, postMessageSend)
                    .AddProperty(Properties.ContactAlreadyExists, isExistingContact)
                    .AddProperty(Properties.PhoneNumberChanged, phoneNumberChanged)
                    .AddProperty(Properties.WebsiteUrlChanged, websiteUrlChanged)
                    .AddProperty(Properties.ProductOrigin, _context)
            );

            _Track(Events.EmailContactCardSavedChanges, AnalyticsProperties.Empty
                .AddProperty("Has Service", hasService)
                .AddProperty("Service changed", serviceChanged)
                .AddProperty("Has Organisation", hasOrganisation)
                .AddProperty("Organisation changed", organisationChanged)
                .AddProperty("DisplayName changed", displayNameChanged)
                .AddProperty("Notes changed", notesChanged));
        }

        /// <summary>
        /// PostMessageSend is always true for a skip. TrackClinicianContactEditSave instead records
        /// the caller's value.
        /// </summary>
        public void TrackClinicianContactEditSkip()
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianContactEditSkip,
                EventObjectType.Button,
                EventAction.Click
            );

            var props = DefaultProperties.AddProperty(Properties.PostMessageSend, true);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Structured Tab click with the three directory counts, then the same counts under plain
        /// string keys through _TrackViewedDirectoryLegacy.
        /// </summary>
        public void TrackViewedDirectory(int totalNumberOfContacts, int contactsWithNoService, int sharedDirectoriesCount)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactSearch,
                    EventObjectType.Tab,
                    EventAction.Click
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.TotalNumberOfContacts, totalNumberOfContacts)
                    .AddProperty(Properties.ContactsWithNoService, contactsWithNoService)
                    .AddProperty(Properties.SharedDirectoriesCount, sharedDirectoriesCount)
            );

            _TrackViewedDirectoryLegacy(totalNumberOfContacts, contactsWithNoService, sharedDirectoriesCount);
        }

        /// <summary>
        /// Uses the same object name, type and action as TrackViewedDirectory and adds no
        /// properties of its own. Only the leading integer, 3 instead of 2, differs between the
        /// two, and there is no second event.
        /// </summary>
        public void TrackViewedNationalDirectory()
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactSearch,
                    EventObjectType.Tab,
                    EventAction.Click
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(3, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
            );
        }

        /// <summary>
        /// Api/Load for recently contacted entries, with the leading integer 1 and the count as
        /// given.
        /// </summary>
        public void TrackLoadedNationalDirectoryRecentContacts(int countRecentlyContacted)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactRecentFetched,
                    EventObjectType.Api,
                    EventAction.Load
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.CountRecentlyContacted, countRecentlyContacted)
            );
        }

        /// <summary>
        /// Passes DefaultProperties with nothing added, then sends Events.EmailClickedClearIcon
        /// with null properties.
        /// </summary>
        public void TrackClinicianContactSearchClear()
        {
            _Track(UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianContactSearchClear,
                EventObjectType.Button,
                EventAction.Click
            ), DefaultProperties);

            _Track(Events.EmailClickedClearIcon, null);
        }

        /// <summary>
        /// First of four patient-match button events. Each of the four records the conversation id
        /// on DefaultProperties and differs only in object name; Select also records
        /// IsCurrentPatient.
        /// </summary>
        public void TrackClinicianConversationPatientMatchSearch(string clinicianConversationId)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianConversationPatientMatchSearch,
                EventObjectType.Button,
                EventAction.Click
            );

            var props = DefaultProperties.AddProperty(Properties.ClinicianConversationId, clinicianConversationId);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// isCurrentPatient tells apart picking the patient already open from picking another one,
        /// as reported by the caller.
        /// </summary>
        public void TrackClinicianConversationPatientMatchSelect(string clinicianConversationId, bool isCurrentPatient)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianConversationPatientMatchSelect,
                EventObjectType.Button,
                EventAction.Click
            );

            var props = DefaultProperties
                .AddProperty(Properties.ClinicianConversationId, clinicianConversationId)
                .AddProperty(Properties.IsCurrentPatient, isCurrentPatient);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Change button in patient matching. It has the same property set as the search event.
        /// </summary>
        public void TrackClinicianConversationPatientMatchChange(string clinicianConversationId)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianConversationPatientMatchChange,
                EventObjectType.Button,
                EventAction.Click
            );

            var props = DefaultProperties.AddProperty(Properties.ClinicianConversationId, clinicianConversationId);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Confirm button in patient matching. It has the same property set as the search and
        /// change events.
        /// </summary>
        public void TrackClinicianConversationPatientMatchConfirm(string clinicianConversationId)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianConversationPatientMatchConfirm,
                EventObjectType.Button,
                EventAction.Click
            );

            var props = DefaultProperties.AddProperty(Properties.ClinicianConversationId, clinicianConversationId);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// ProductOrigin is fixed to AnalyticPropertyValue.ProductOrigin.ClinicianMessage instead
        /// of _context, so this event reports the same origin from any instance.
        /// </summary>
        public void TrackOpenedPatientInPrincipalSystem()
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.OpenPatientInMedicalRecord,
                    EventObjectType.Button,
                    EventAction.Click
                ),
                AnalyticsProperties.CreateWithGlobalProperties(
                        2, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(
                        Properties.ProductOrigin,
                        AnalyticPropertyValue.ProductOrigin.ClinicianMessage
                    )
            );
        }

        /// <summary>
        /// Server-side Create event with user type System. The conversationUrl argument is stored
        /// under ConversationUrlId, next to the template name and numeric id.
        /// </summary>
        public void TrackHtmlTemplateBuilt(string conversationUrl, string template, int templateId)
        {
            _Track(
                UserAnalyticsEvent.CreateForServer(
                    EventObjectName.ClinicianMessageExternalTemplate,
                    EventAction.Create
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        1,
                        EventUserType.System,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ConversationUrlId, conversationUrl)
                    .AddProperty(Properties.TemplateName, template)
                    .AddProperty(Properties.TemplateId, templateId)
            );
        }

        /// <summary>
        /// Server-side Create on the ClinicianContactCard object, so it shares the object name with
        /// TrackViewedContactCard but differs in action and user type. contactId is an int here
        /// while the desktop events pass strings. respondedRate is an int and is sent unscaled.
        /// </summary>
        public void TrackContactMetadataResponse(
            int contactId,
            int messagesSent,
            int messagesSentByPractice,
            int respondedRate)
        {
            _Track(
                UserAnalyticsEvent.CreateForServer(
                    EventObjectName.ClinicianContactCard,
                    EventAction.Create
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(2, EventUserType.System, EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.ClinicianContactId, contactId)
                    .AddProperty(Properties.CountTotalMessageSent, messagesSent)
                    .AddProperty(Properties.CountFromOrganisationMessageSent, messagesSentByPractice)
                    .AddProperty(Properties.AverageResponseMessageRateDay, respondedRate)
            );
        }

        /// <summary>
        /// The structured event gets the casing-adjusted value through _ApplyValueCasing. The
        /// second event then receives the original useCase string.
        /// </summary>
        public void TrackClickedSpecificUseCase(string useCase)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianMessageUseCase,
                    EventObjectType.ListItem,
                    EventAction.Click
                ),
                DefaultProperties.AddProperty(Properties.UseCase, _ApplyValueCasing(useCase)));

            _TrackClickedSpecificUseCaseLegacy(useCase);
        }

        /// <summary>
        /// Sends only the Legacy-named "Opened"/"Window" event; this method has no structured
        /// counterpart.
        /// </summary>
        public void TrackOpenedEmail(bool patientSelected)
        {
            _TrackOpenedEmailLegacy(patientSelected);
        }

        /// <summary>
        /// Hands the page-view event, the caller's stopwatch and DefaultProperties to _TrackTimed,
        /// and returns the IAnalyticsEventTimer it produces. The properties are fixed at this call;
        /// whatever finishes the timing is up to the caller holding the returned timer.
        /// </summary>
        public IAnalyticsEventTimer TrackViewed(IStopWatch stopWatch) => _TrackTimed(UserAnalyticsEvent.CreateForDesktop(EventObjectName.ClinicianMessage, EventObjectType.Page, EventAction.View), stopWatch, DefaultProperties);

        /// <summary>
        /// countEmailAddressScan is recorded as given, and the same key is reused by
        /// TrackSelectedScannedEmailAddress.
        /// </summary>
        public void TrackClinicianMessageComposePageView(int countEmailAddressScan)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianMessageCompose,
                    EventObjectType.Page,
                    EventAction.View
                ),
                DefaultProperties
                    .AddProperty(Properties.CountEmailAddressScan, countEmailAddressScan)
            );
        }

        /// <summary>
        /// EmailAddressSource is always the literal "AttachmentScan" on this path. The count uses
        /// the same key as the compose page view.
        /// </summary>
        public void TrackSelectedScannedEmailAddress(int countEmailAddressScan)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianMessageEmailSelect,
                    EventObjectType.ListItem,
                    EventAction.Click
                ),
                DefaultProperties
                    .AddProperty(Properties.EmailAddressSource, "AttachmentScan")
                    .AddProperty(Properties.CountEmailAddressScan, countEmailAddressScan)
            );
        }

        /// <summary>
        /// Splits one send click across two helpers, in order. The structured helper gets a subset
        /// passed by name. The Legacy-named dispatcher gets another subset by position.
        /// canReplyFromWeb, ndrWarningVisible, activeCampaignEmailAddress, countSnomedCode,
        /// templateType, withMergeField and usedKeyboardShortcut reach only the structured event.
        /// The preview and clear flags, hasAttachments, the contact counts, isLikelyReferral,
        /// isAttachFirst, clickedScannedEmailAddress and isMatchedToPatient reach only the second
        /// one.
        /// </summary>
        public void TrackClickedSendAndSaveToRecord(
            bool isReply,
            bool sendSuccess,
            string templateTitle,
            bool? writeSuccess,
            bool containsPatientRecord,
            bool previewedPatientRecord,
            bool clearedLocalPatientRecord,
            bool clearedPreviewDocumentFiles,
            bool hasAttachments,
            int countAttachment,
            ImmutableArray<string> attachmentFileTypes,
            int bodyLength,
            string emailConversationId,
            string outgoingEmailMessageId,
            string externalEmailContactId,
            string recipientEmailAddressHash,
            bool pickedContactFromDirectory,
            int allContactsCount,
            int? filteredContactsOnDirectoryPickCount,
            bool isLikelyReferral,
            bool isToAddressOnAllowList,
            bool isAttachFirst,
            int scannedEmailAddressCount,
            bool clickedScannedEmailAddress,
            bool sentToScannedEmailAddress,
            bool isUrgent,
            bool isMatchedToPatient,
            bool canReplyFromWeb,
            bool ndrWarningVisible,
            string activeCampaignEmailAddress,
            int countSnomedCode,
            string templateType,
            bool withMergeField,
            bool usedKeyboardShortcut)
        {
            // Named arguments keep the many same-typed bools matched to the right parameters. A
            // new field needs this call, the helper's signature and its property chain updated
            // together.
            _TrackClickedSendAndSaveToRecordRudderstack(
                isReply: isReply,
                sendSuccess: sendSuccess,
                templateTitle: templateTitle,
                writeSuccess: writeSuccess,
                containsPatientRecord: containsPatientRecord,
                countAttachment: countAttachment,
                attachmentFileTypes: attachmentFileTypes,
                bodyLength: bodyLength,
                emailConversationId: emailConversationId,
                outgoingEmailMessageId: outgoingEmailMessageId,
                externalEmailContactId: externalEmailContactId,
                recipientEmailAddressHash: recipientEmailAddressHash,
                pickedContactFromDirectory: pickedContactFromDirectory,
                isToAddressOnAllowList: isToAddressOnAllowList,
                scannedEmailAddressCount: scannedEmailAddressCount,
                sentToScannedEmailAddress: sentToScannedEmailAddress,
                isUrgent: isUrgent,
                canReplyFromWeb: canReplyFromWeb,
                ndrWarningVisible: ndrWarningVisible,
                activeCampaignEmailAddress: activeCampaignEmailAddress,
                countSnomedCode: countSnomedCode,
                templateType: templateType,
                withMergeField: withMergeField,
                usedKeyboardShortcut: usedKeyboardShortcut);

            // Positional arguments must follow the order of _TrackSendAndSaveLegacy's signature
            // exactly. Many neighbours are bool or int, so a swapped pair compiles and silently
            // records values under the wrong keys.
            _TrackSendAndSaveLegacy(
                isReply,
                sendSuccess,
                templateTitle,
                writeSuccess,
                containsPatientRecord,
                previewedPatientRecord,
                clearedLocalPatientRecord,
                clearedPreviewDocumentFiles,
                hasAttachments,
                countAttachment,
                attachmentFileTypes,
                bodyLength,
                emailConversationId,
                outgoingEmailMessageId,
                externalEmailContactId,
                recipientEmailAddressHash,
                pickedContactFromDirectory,
                allContactsCount,
                filteredContactsOnDirectoryPickCount,
                isLikelyReferral,
                isToAddressOnAllowList,
                isAttachFirst,
                scannedEmailAddressCount,
                clickedScannedEmailAddress,
                sentToScannedEmailAddress,
                isUrgent,
                isMatchedToPatient);
        }

        /// <summary>
        /// Reports a send that failed before any request was made: the structured event first, then
        /// a second event holding only the reason. None of the ids from a completed send exist yet,
        /// so this path takes no conversation or message id.
        /// </summary>
        public void TrackSendAndSaveErrorBeforeSend(
            bool isReply,
            string templateTitle,
            bool containsPatientRecord,
            int countAttachment,
            ImmutableArray<string> attachmentFileTypes,
            int bodyLength,
            string recipientEmailAddressHash,
            bool pickedContactFromDirectory,
            bool isToAddressOnAllowList,
            int scannedEmailAddressCount,
            bool sentToScannedEmailAddress,
            bool isUrgent,
            string preRequestErrorReason,
            bool canReplyFromWeb)
        {
            _TrackSendAndSaveErrorBeforeSendRudderstack(
                isReply: isReply,
                templateTitle: templateTitle,
                containsPatientRecord: containsPatientRecord,
                countAttachment: countAttachment,
                attachmentFileTypes: attachmentFileTypes,
                bodyLength: bodyLength,
                recipientEmailAddressHash: recipientEmailAddressHash,
                pickedContactFromDirectory: pickedContactFromDirectory,
                isToAddressOnAllowList: isToAddressOnAllowList,
                scannedEmailAddressCount: scannedEmailAddressCount,
                sentToScannedEmailAddress: sentToScannedEmailAddress,
                isUrgent: isUrgent,
                preRequestErrorReason: preRequestErrorReason,
                canReplyFromWeb: canReplyFromWeb);

            _TrackSendAndSaveErrorBeforeSendLegacy(preRequestErrorReason);
        }

        /// <summary>
        /// The structured event sends DefaultProperties only, so it does not tell a reply from a
        /// new message. Only the second event's noun, chosen by isReply, records that.
        /// </summary>
        public void TrackClickedComposeEmail(bool isReply)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianMessageNew,
                    EventObjectType.Button,
                    EventAction.Click
                ),
                DefaultProperties
            );

            _TrackClickedComposeEmailLegacy(isReply);
        }

        /// <summary>
        /// Uses the same ClinicianMessageSend Button click as the success path. A failure is told
        /// apart only by SendSuccess and WriteToMedicalRecordSuccess, always false here, and by
        /// ErrorReason. This helper starts from DefaultProperties, while the success helper uses
        /// CreateWithGlobalProperties with 4. Attachment types go through AddPropertyIfHasElements
        /// rather than AddProperty.
        /// </summary>
        private void _TrackSendAndSaveErrorBeforeSendRudderstack(
            bool isReply,
            string templateTitle,
            bool containsPatientRecord,
            int countAttachment,
            ImmutableArray<string> attachmentFileTypes,
            int bodyLength,
            string recipientEmailAddressHash,
            bool pickedContactFromDirectory,
            bool isToAddressOnAllowList,
            int scannedEmailAddressCount,
            bool sentToScannedEmailAddress,
            bool isUrgent,
            string preRequestErrorReason,
            bool canReplyFromWeb)
        {
            var props = DefaultProperties
                .AddProperty(Properties.IsReply, isReply)
                .AddProperty(Properties.RecipientEmailAddressHash, recipientEmailAddressHash)
                .AddProperty(Properties.WriteToMedicalRecordSuccess, false)
                .AddProperty(Properties.SendSuccess, false)
                .AddProperty(Properties.MessageLength, bodyLength)
                .AddProperty(Properties.TemplateName, templateTitle)
                .AddProperty(Properties.ScannedEmailAddressCount, scannedEmailAddressCount)
                .AddProperty(Properties.WithPatientRecord, containsPatientRecord)
                .AddProperty(Properties.PickedContactFromDirectory, pickedContactFromDirectory)
                .AddProperty(Properties.SentToScannedEmailAddress, sentToScannedEmailAddress)
                .AddProperty(Properties.CountAttachment, countAttachment)
                .AddProperty(Properties.IsAddressOnAllowList, isToAddressOnAllowList)
                .AddProperty(Properties.IsUrgent, isUrgent)
                .AddProperty(Properties.CanReplyFromWeb, canReplyFromWeb)
                .AddPropertyIfHasElements(Properties.AttachmentFileTypes, attachmentFileTypes)
                .AddProperty(Properties.ErrorReason, preRequestErrorReason);

            var evt = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianMessageSend,
                EventObjectType.Button,
                EventAction.Click);

            _Track(evt, props);
        }

        /// <summary>
        /// Builds the success-path property set on CreateWithGlobalProperties with the leading
        /// integer 4. writeSuccess is a nullable bool and is handed on as is, so null stays
        /// distinct from false. This is the only send event that records the conversation, message
        /// and contact ids.
        /// </summary>
        private void _TrackClickedSendAndSaveToRecordRudderstack(
            bool isReply,
            bool sendSuccess,
            string templateTitle,
            bool? writeSuccess,
            bool containsPatientRecord,
            int countAttachment,
            ImmutableArray<string> attachmentFileTypes,
            int bodyLength,
            string emailConversationId,
            string outgoingEmailMessageId,
            string externalEmailContactId,
            string recipientEmailAddressHash,
            bool pickedContactFromDirectory,
            bool isToAddressOnAllowList,
            int scannedEmailAddressCount,
            bool sentToScannedEmailAddress,
            bool isUrgent,
            bool canReplyFromWeb,
            bool ndrWarningVisible,
            string activeCampaignEmailAddress,
            int countSnomedCode,
            string templateType,
            bool withMergeField,
            bool usedKeyboardShortcut)
        {
            var clickSendAndSaveProps = AnalyticsProperties
                .CreateWithGlobalProperties(4,
                    EventUserType.HealthcareProfessional,
                    EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.IsReply, isReply)
                .AddProperty(Properties.RecipientEmailAddressHash, recipientEmailAddressHash)
                .AddProperty(Properties.WriteToMedicalRecordSuccess, writeSuccess)
                .AddProperty(Properties.EmailConversationId, emailConversationId)
                .AddProperty(Properties.EmailContactId, externalEmailContactId)
                .AddProperty(Properties.SendSuccess, sendSuccess)
                .AddProperty(Properties.MessageLength, bodyLength)
                .AddProperty(Properties.TemplateName, templateTitle)
                .AddProperty(Properties.ScannedEmailAddressCount, scannedEmailAddressCount)
                .AddProperty(Properties.WithPatientRecord, containsPatientRecord)
                .AddProperty(Properties.PickedContactFromDirectory, pickedContactFromDirectory)
                .AddProperty(Properties.SentToScannedEmailAddress, sentToScannedEmailAddress)
                .AddProperty(Properties.CountAttachment, countAttachment)
                .AddProperty(Properties.IsAddressOnAllowList, isToAddressOnAllowList)
                .AddProperty(Properties.IsUrgent, isUrgent)
                .AddProperty(Properties.CanReplyFromWeb, canReplyFromWeb)
                .AddPropertyIfHasElements(Properties.AttachmentFileTypes, attachmentFileTypes)
                .AddProperty(Properties.OutgoingEmailMessageId, outgoingEmailMessageId)
                .AddProperty(Properties.NdrWarningVisible, ndrWarningVisible)
                .AddProperty(Properties.ActiveCampaignEmailAddress, activeCampaignEmailAddress)
                .AddProperty(Properties.CountSnomedCode, countSnomedCode)
                .AddProperty(Properties.TemplateType, templateType)
                .AddProperty(Properties.WithMergeField, withMergeField)
                .AddProperty(Properties.UsedKeyboardShortcut, usedKeyboardShortcut);

            var evt = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianMessageSend,
                EventObjectType.Button,
                EventAction.Click);

            _Track(evt, clickSendAndSaveProps);
        }

        /// <summary>
        /// Sends Events.EmailClickedSpecificUseCase with the unmodified use case under the literal
        /// key "Use Case".
        /// </summary>
        private void _TrackClickedSpecificUseCaseLegacy(string useCase)
        {
            var props = AnalyticsProperties.Empty
                .AddProperty("Use Case", useCase);
            _Track(Events.EmailClickedSpecificUseCase, props);
        }

        /// <summary>
        /// Uses the verb and noun overload of _Track with "Opened" and "Window" and one "Patient
        /// Selected" flag.
        /// </summary>
        private void _TrackOpenedEmailLegacy(bool patientSelected)
        {
            _Track(
                "Opened",
                "Window",
                AnalyticsProperties.Empty.AddProperty("Patient Selected", patientSelected));
        }

        /// <summary>
        /// Picks exactly one of two events by isReply. With isReply true, the reply event records
        /// isMatchedToPatient but drops the directory, scan, allow-list, referral and urgency
        /// fields. For example, isUrgent true on a reply is not recorded in this event. With
        /// isReply false, the send event records those fields but not isMatchedToPatient.
        /// </summary>
        private void _TrackSendAndSaveLegacy(
            bool isReply,
            bool sendSuccess,
            string templateTitle,
            bool? writeSuccess,
            bool containsPatientRecord,
            bool previewedPatientRecord,
            bool clearedLocalPatientRecord,
            bool clearedPreviewDocumentFiles,
            bool hasAttachments,
            int countAttachment,
            ImmutableArray<string> attachmentFileTypes,
            int bodyLength,
            string emailConversationId,
            string outgoingEmailMessageId,
            string externalEmailContactId,
            string recipientEmailAddressHash,
            bool pickedContactFromDirectory,
            int allContactsCount,
            int? filteredContactsOnDirectoryPickCount,
            bool isLikelyReferral,
            bool isToAddressOnAllowList,
            bool isAttachFirst,
            int scannedEmailAddressCount,
            bool clickedScannedEmailAddress,
            bool sentToScannedEmailAddress,
            bool isUrgent,
            bool isMatchedToPatient)
        {
            if (isReply)
            {
                _TrackClickedReplyAndSaveToRecordLegacy(sendSuccess, templateTitle, writeSuccess, containsPatientRecord,
                    previewedPatientRecord, clearedLocalPatientRecord, clearedPreviewDocumentFiles, hasAttachments,
                    countAttachment, attachmentFileTypes, bodyLength, emailConversationId, outgoingEmailMessageId,
                    externalEmailContactId, recipientEmailAddressHash, isMatchedToPatient);
                // The early return stops the non-reply event below from also firing, so each click
                // produces one event from this dispatcher.
                return;
            }

            _TrackClickedSendAndSaveToRecordLegacy(sendSuccess, templateTitle, writeSuccess, containsPatientRecord,
                previewedPatientRecord, clearedLocalPatientRecord, clearedPreviewDocumentFiles, hasAttachments,
                countAttachment, attachmentFileTypes, bodyLength, emailConversationId, outgoingEmailMessageId,
                externalEmailContactId, recipientEmailAddressHash, pickedContactFromDirectory, allContactsCount,
                filteredContactsOnDirectoryPickCount, isLikelyReferral, isToAddressOnAllowList, isAttachFirst,
                scannedEmailAddressCount, clickedScannedEmailAddress, sentToScannedEmailAddress, isUrgent);
        }

        private void _TrackClickedSendAndSaveToRecordLegacy(
            bool sendSuccess,
            string templateTitle,
            bool? writeSuccess,
            bool containsPatientRecord,
            bool previewedPatientRecord,
            bool clearedLocalPatientRecord,
            bool clearedPreviewDocumentFiles,
            bool hasAttachments,
            int countAttachment,
            ImmutableArray<string> attachmentFileTypes,
            int bodyLength,
            string emailConversationId,
            string outgoingEmailMessageId,
            string externalEmailContactId,
            string recipientEmailAddressHash,
            bool pickedContactFromDirectory,
            int allContactsCount,
            int? filteredContactsOnDirectoryPickCount,
            bool isLikelyReferral,
            bool isToAddressOnAllowList,
            bool isAttachFirst,
            int scannedEmailAddressCount,
            bool clickedScannedEmailAddress,
            bool sentToScannedEmailAddress,
            bool isUrgent)
        {
            // Keys are human-readable literals, some with spaces. Attachment types are joined with
            // ", ", so ["pdf", "docx"] becomes "pdf, docx" and an empty array becomes "".
            // writeSuccess and filteredContactsOnDirectoryPickCount are nullable and are passed
            // through unchanged.
            var clickSendAndSaveProps = AnalyticsProperties.Empty
                .AddProperty("Send Success", sendSuccess)
                .AddProperty("Template", templateTitle)
                .AddProperty("Write to Record Success", writeSuccess)
                .AddProperty("With patient record", containsPatientRecord)
                .AddProperty("Previewed patient record", previewedPatientRecord)
                .AddProperty("Cleared patient record local files", clearedLocalPatientRecord)
                .AddProperty("Cleared preview document local files", clearedPreviewDocumentFiles)
                .AddProperty("Has Attachments", hasAttachments)
                .AddProperty("Attachment count", countAttachment)
                .AddProperty("Attachment file types", string.Join(", ", attachmentFileTypes))
                .AddProperty("Message length (characters)", bodyLength)
                .AddProperty("EmailConversationId", emailConversationId)
                .AddProperty("OutgoingEmailMessageId", outgoingEmailMessageId)
                .AddProperty("ExternalEmailContactId", externalEmailContactId)
                .AddProperty("Picked contact from directory", pickedContactFromDirectory)
                .AddProperty("Total contacts", allContactsCount)
                .AddProperty("Filtered contacts", filteredContactsOnDirectoryPickCount)
                .AddProperty("IsLikelyReferral", isLikelyReferral)
                .AddProperty("IsToAddressOnAllowList", isToAddressOnAllowList)
                .AddProperty("IsAttachFirst", isAttachFirst)
                .AddProperty("ScannedEmailAddressCount", scannedEmailAddressCount)
                .AddProperty("ClickedScannedEmailAddress", clickedScannedEmailAddress)
                .AddProperty("SentToScannedEmailAddress", sentToScannedEmailAddress)
                .AddProperty("RecipientEmailAddressHash", recipientEmailAddressHash)
                .AddProperty("IsUrgent", isUrgent);

            // Non-reply sends are reported under Events.EmailClickedSendAndSaveToRecord.
            _Track(Events.EmailClickedSendAndSaveToRecord, clickSendAndSaveProps);
        }

        /// <summary>
        /// Reply variant of the send event. It takes only the fields that the reply branch of
        /// _TrackSendAndSaveLegacy forwards.
        /// </summary>
        private void _TrackClickedReplyAndSaveToRecordLegacy(
            bool sendSuccess,
            string templateTitle,
            bool? writeSuccess,
            bool containsPatientRecord,
            bool previewedPatientRecord,
            bool clearedLocalPatientRecord,
            bool clearedPreviewDocumentFiles,
            bool hasAttachments,
            int countAttachment,
            ImmutableArray<string> attachmentFileTypes,
            int bodyLength,
            string emailConversationId,
            string outgoingEmailMessageId,
            string externalEmailContactId,
            string recipientEmailAddressHash,
            bool isMatchedToPatient)
        {
            // The first fifteen keys match the send variant exactly, so both events share columns.
            // It ends with "Is matched to patient", which the send variant does not have.
            var clickReplyAndSaveProps = AnalyticsProperties.Empty
                .AddProperty("Send Success", sendSuccess)
                .AddProperty("Template", templateTitle)
                .AddProperty("Write to Record Success", writeSuccess)
                .AddProperty("With patient record", containsPatientRecord)
                .AddProperty("Previewed patient record", previewedPatientRecord)
                .AddProperty("Cleared patient record local files", clearedLocalPatientRecord)
                .AddProperty("Cleared preview document local files", clearedPreviewDocumentFiles)
                .AddProperty("Has Attachments", hasAttachments)
                .AddProperty("Attachment count", countAttachment)
                .AddProperty("Attachment file types", string.Join(", ", attachmentFileTypes))
                .AddProperty("Message length (characters)", bodyLength)
                .AddProperty("EmailConversationId", emailConversationId)
                .AddProperty("OutgoingEmailMessageId", outgoingEmailMessageId)
                .AddProperty("ExternalEmailContactId", externalEmailContactId)
                .AddProperty("RecipientEmailAddressHash", recipientEmailAddressHash)
                .AddProperty("Is matched to patient", isMatchedToPatient);

            // Reply sends go under a separate constant, Events.EmailClickedReplyAndSaveToRecord.
            _Track(Events.EmailClickedReplyAndSaveToRecord, clickReplyAndSaveProps);
        }

        /// <summary>
        /// The pre-send error reason is the only property, stored under the literal key "Reason".
        /// </summary>
        private void _TrackSendAndSaveErrorBeforeSendLegacy(string reason)
        {
            var props = AnalyticsProperties.Empty.AddProperty("Reason", reason);
            _Track(Events.EmailClickedSendAndSaveToRecordError, props);
        }

        /// <summary>
        /// The noun is "Compose Reply Email" when isReply is true and "Compose New Email"
        /// otherwise. No properties are sent.
        /// </summary>
        private void _TrackClickedComposeEmailLegacy(bool isReply)
        {
            _Track(
                "Clicked",
                isReply ? "Compose Reply Email" : "Compose New Email",
                null
            );
        }

        /// <summary>
        /// Repeats the three directory counts from TrackViewedDirectory under literal keys spelled
        /// the same as the parameter names.
        /// </summary>
        private void _TrackViewedDirectoryLegacy(int totalNumberOfContacts, int contactsWithNoService, int sharedDirectoriesCount)
        {
            _Track(
                Events.EmailViewedDirectory,
                AnalyticsProperties.Empty
                    .AddProperty("TotalNumberOfContacts", totalNumberOfContacts)
                    .AddProperty("ContactsWithNoService", contactsWithNoService)
                    .AddProperty("SharedDirectoriesCount", sharedDirectoriesCount)
            );
        }

        /// <summary>
        /// Sends Events.AddContactFlowStarted with null properties.
        /// </summary>
        private void _TrackAddContactFlowStartedLegacy()
        {
            _Track(Events.AddContactFlowStarted, null);
        }

        /// <summary>
        /// Records contactAlreadyExists under the literal "ContactAlreadyExists" on
        /// Events.ClickedContinueInAddContactFlow.
        /// </summary>
        private void _TrackClickedContinueInAddContactFlowLegeacy(bool contactAlreadyExists)
        {
            _Track(Events.ClickedContinueInAddContactFlow, AnalyticsProperties.Empty.AddProperty("ContactAlreadyExists", contactAlreadyExists));
        }

        private void _TrackContactAddedLegacy(bool contactAlreadyExists)
        {
            _Track(Events.ContactAdded, AnalyticsProperties.Empty.AddProperty("ContactAlreadyExists", contactAlreadyExists));
        }

        /// <summary>
        /// Sends Events.ClickedCancelInAddContactFlow with null properties.
        /// </summary>
        private void _TrackAddContactFlowCancelledLegacy()
        {
            _Track(Events.ClickedCancelInAddContactFlow, null);
        }

        /// <summary>
        /// hasInstitution is stored as "Has Organisation", matching the key spelling used by the
        /// save-changes event.
        /// </summary>
        private void _TrackViewedContactCardLegacy(bool hasService, bool hasInstitution)
        {
            var props = AnalyticsProperties.Empty
                .AddProperty("Has Service", hasService)
                .AddProperty("Has Organisation", hasInstitution);
            _Track(Events.EmailViewedContactCard, props);
        }

        /// <summary>
        /// Sends only a verb and noun event. Success and the unmatched state are recorded as
        /// passed, and there is no structured counterpart.
        /// </summary>
        public void TrackClickedMarkAsDone(bool success, bool isUnmatched)
        {
            _Track("Clicked", "Mark as Done",
                AnalyticsProperties.Empty.AddProperty("Success", success).AddProperty("Is Unmatched", isUnmatched));
        }

        /// <summary>
        /// Verb and noun event "Clicked"/"Re-Open" with a single "Success" flag.
        /// </summary>
        public void TrackClickedReOpen(bool success)
        {
            _Track("Clicked", "Re-Open", AnalyticsProperties.Empty.AddProperty("Success", success));
        }

        /// <summary>
        /// This and the next three methods use the single-argument _Track overload, sending the
        /// Events constant with no properties.
        /// </summary>
        public void TrackExternalEmailClickedAttach()
        {
            _Track(Events.EmailClickedAttach);
        }

        public void TrackExternalEmailClickedAttachFromDesktop()
        {
            _Track(Events.EmailClickedAttachFromDesktop);
        }

        public void TrackExternalEmailClickedAttachFromClinicalRecord()
        {
            _Track(Events.EmailClickedAttachFromClinicalRecord);
        }

        public void TrackExternalEmailClickedInMessageField()
        {
            _Track(Events.EmailClickedInMessageField);
        }

        /// <summary>
        /// directoryType is the only property. It uses the same "DirectoryType" key as the contact
        /// selection event.
        /// </summary>
        public void TrackExternalEmailTypedInSendToField(string directoryType)
        {
            _Track(
                Events.EmailTypedInSendToField,
                AnalyticsProperties
                    .Empty
                    .AddProperty("DirectoryType", directoryType)
            );
        }

        /// <summary>
        /// Typing in the message field is sent as an Events constant with no properties.
        /// </summary>
        public void TrackExternalEmailTypedInMessageField()
        {
            _Track(Events.EmailTypedInMessageField);
        }

        /// <summary>
        /// The institution argument is stored under "Organisation", not "Institution".
        /// </summary>
        public void TrackSelectedContactCard(string service, string institution)
        {
            var props = AnalyticsProperties.Empty
                .AddProperty("Service", service)
                .AddProperty("Organisation", institution);
            _Track(Events.EmailSelectedContactCard, props);
        }

        /// <summary>
        /// The next three methods each send a bare Events constant, for leaving the card,
        /// cancelling card changes and going back in the edit flow.
        /// </summary>
        public void TrackBackFromContactCard()
        {
            _Track(Events.EmailBackFromContactCard);
        }

        public void TrackContactCardCancelChanges()
        {
            _Track(Events.EmailEditContactCardCancelled);
        }

        public void TrackClickedBackInEditContactFlow()
        {
            _Track(Events.ClickedBackInEditContactFlow);
        }

        /// <summary>
        /// Verb and noun event for saving to the record, with a single "Success" flag.
        /// </summary>
        public void TrackClickedSaveToRecord(bool success)
        {
            _Track("Clicked", "Save to record", AnalyticsProperties.Empty.AddProperty("Success", success));
        }

        /// <summary>
        /// Records the onboarding card's number and name as given. Nothing here checks that they
        /// refer to the same card.
        /// </summary>
        public void TrackViewedOnboardingPopup(int cardNumber, string cardName)
        {
            _Track(
                Events.EmailViewedOnboardingPopup,
                AnalyticsProperties
                    .Empty
                    .AddProperty("Card number", cardNumber)
                    .AddProperty("Card name", cardName)
            );
        }

        /// <summary>
        /// Contacts button click, sent as a bare Events constant.
        /// </summary>
        public void TrackClickedContactsButton()
        {
            _Track(Events.EmailClickedContactsButton);
        }

        /// <summary>
        /// Verb and noun event. The conversation length, subfolder string, unread flag and
        /// unmatched flag are each recorded under a literal key.
        /// </summary>
        public void TrackSelectedConversationFromSummaryList(int conversationLength, string subfolder, bool hasUnread,
            bool isUnmatched)
        {
            _Track(
                "Clicked",
                "Conversation from Summary List",
                AnalyticsProperties
                    .Empty
                    .AddProperty("Length", conversationLength)
                    .AddProperty("Subfolder", subfolder)
                    .AddProperty("Is Unread", hasUnread)
                    .AddProperty("Is Unmatched", isUnmatched)
            );
        }

        /// <summary>
        /// The subfolder is recorded as a free string here. The structured conversation events take
        /// an Enum.
        /// </summary>
        public void TrackSelectedSubfolder(string subfolder)
        {
            _Track(
                "Selected",
                "Subfolder",
                AnalyticsProperties
                    .Empty
                    .AddProperty("Subfolder", subfolder)
            );
        }

        /// <summary>
        /// sectionsIncluded is a single string chosen by the caller. Success is recorded alongside
        /// it, so failed PDF builds are counted too.
        /// </summary>
        public void TrackPatientRecordPdfCreated(bool success, string sectionsIncluded)
        {
            _Track(
                "Clicked",
                "Create patient record summary",
                AnalyticsProperties
                    .Empty
                    .AddProperty("Success", success)
                    .AddProperty("Sections included", sectionsIncluded)
            );
        }

        /// <summary>
        /// Uses the two-argument verb and noun overload, so no property bag is sent.
        /// </summary>
        public void TrackPatientRecordPdfPreviewed()
        {
            _Track(
                "Clicked",
                "Preview patient record summary"
            );
        }

        /// <summary>
        /// Identifies the attachment by checksum under "AttachmentChecksum"; no file name is
        /// recorded.
        /// </summary>
        public void TrackClickedPreviewAttachment(string attachmentChecksum)
        {
            _Track(
                "Clicked",
                "Preview attachment",
                AnalyticsProperties
                    .Empty
                    .AddProperty("AttachmentChecksum", attachmentChecksum)
            );
        }

        /// <summary>
        /// A click in the send-to field sends a bare Events constant.
        /// </summary>
        public void TrackClickedInSendToField()
        {
            _Track(Events.EmailClickedInEmailToField);
        }

        /// <summary>
        /// Selecting a patient sends a bare Events constant with no patient details.
        /// </summary>
        public void TrackSelectedPatient()
        {
            _Track(Events.EmailPatientSelected);
        }

        /// <summary>
        /// The success flag is stored as "OpenedLinkInBrowser", so a failed open appears as false
        /// under that key.
        /// </summary>
        public void TrackClickedSendFeedback(bool success)
        {
            var props = DefaultProperties
                .AddProperty("OpenedLinkInBrowser", success);

            var evt = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianMessageFeedback,
                EventObjectType.Button,
                EventAction.Click);

            _Track(evt, props);
        }

        /// <summary>
        /// HasError is the inverse of success: success true gives HasError false. appOrigin comes
        /// from the caller, not from _context as in TrackClinicianContactSearchAllLoaded.
        /// </summary>
        public void TrackClickedOpenDirectoryIntroduction(
            bool success,
            string resourceLink,
            string resourceTitle,
            string appOrigin)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianContactResource,
                EventObjectType.Link,
                EventAction.Click
            );

            var props = DefaultProperties
                .AddProperty(Properties.HasError, !success)
                .AddProperty(Properties.ResourceLink, resourceLink)
                .AddProperty(Properties.ResourceTitle, resourceTitle)
                .AddProperty(Properties.AppOrigin, appOrigin);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// This and the next three methods each record only the caller's flow string under "Flow",
        /// and differ only in the Events constant.
        /// </summary>
        public void TrackNhsUkWarningDisplayed(string flow)
        {
            var props = AnalyticsProperties.Empty
                .AddProperty("Flow", flow);
            _Track(Events.EmailNhsUkAddressWarningDisplayed, props);
        }

        /// <summary>
        /// Same shape as the previous warning, for the error shown when the to-address fails the
        /// secure check.
        /// </summary>
        public void TrackNotSecureToAddressErrorDisplayed(string flow)
        {
            var props = AnalyticsProperties.Empty
                .AddProperty("Flow", flow);
            _Track(Events.EmailNotSecureToAddressErrorDisplayed, props);
        }

        /// <summary>
        /// Same shape, for the address validation error.
        /// </summary>
        public void TrackToAddressValidationErrorDisplayed(string flow)
        {
            var props = AnalyticsProperties.Empty
                .AddProperty("Flow", flow);
            _Track(Events.EmailAddressValidationErrorDisplayed, props);
        }

        /// <summary>
        /// Same shape, for the address-not-in-use warning.
        /// </summary>
        public void TrackEmailNotInUseWarningDisplayed(string flow)
        {
            var props = AnalyticsProperties.Empty
                .AddProperty("Flow", flow);
            _Track(Events.EmailNotInUseValidationWarningDisplayed, props);
        }

        /// <summary>
        /// Uses the Response action on the ClinicianContactSearch Tab. The error message and search
        /// origin are recorded as plain strings.
        /// </summary>
        public void TrackContactValidationDisplayed(string errorMessage, string origin)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianContactSearch,
                EventObjectType.Tab,
                EventAction.Response
            );

            var props = DefaultProperties
                .AddProperty(Properties.ErrorReason, errorMessage)
                .AddProperty(Properties.SearchOrigin, origin);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Returns what the name-plus-properties _Track overload returns, so the caller gets the
        /// IAnalyticsTracker back. The event name is the literal dialog description, not an Events
        /// constant.
        /// </summary>
        public IAnalyticsTracker TrackSendEmailWithErrorAttachmentDialogChoice(bool didApproveSend)
        {
            return _Track(
                "Dialog to confirm send email with attachments in error state",
                AnalyticsProperties.Empty.AddProperty("DidApproveSend", didApproveSend)
            );
        }

        /// <summary>
        /// Adds the organisation id through its dedicated helper before the conversation and sender
        /// ids. All three are ints taken as given.
        /// </summary>
        public void TrackEmailReceivedAndMatchedToConversation(int organisationId, int conversationId, int senderId)
        {
            _Track(
                Events.EmailReceivedAndMatchedToConversation,
                AnalyticsProperties.Empty
                    .AddAppInsightsOrganisationId(organisationId)
                    .AddProperty("ConversationId", conversationId)
                    .AddProperty("SenderId", senderId)
            );
        }

        /// <summary>
        /// state is free text under "Expanded or collapsed"; nothing limits it to those two words.
        /// </summary>
        public void TrackToggledPreviousMessages(string uniqueId, string state)
        {
            var props = AnalyticsProperties
                .Empty
                .AddProperty("Unique ID", uniqueId)
                .AddProperty("Expanded or collapsed", state);

            _Track(Events.ToggledMessageHistory, props);
        }

        /// <summary>
        /// Reports the visibility before and after the click. OldValue is taken as the inverse of
        /// activityVisible: with activityVisible true, OldValue is false and NewValue is true. This
        /// assumes the click flips visibility.
        /// </summary>
        public void TrackClickedContactActivityLink(string contactId, bool activityVisible)
        {
            var analyticsEvent = UserAnalyticsEvent.CreateForDesktop(
                EventObjectName.ClinicianContactActivitySummary,
                EventObjectType.Link,
                EventAction.Click
            );

            var props = DefaultProperties
                .AddProperty(Properties.ClinicianContactId, contactId)
                .AddProperty(Properties.OldValue, !activityVisible)
                .AddProperty(Properties.NewValue, activityVisible);

            _Track(analyticsEvent, props);
        }

        /// <summary>
        /// Converts to UTC before formatting, so 10:30:00 at offset +01:00 is sent with 09:30:00 as
        /// its time. The format has no offset suffix and uses a 24-hour clock. The UTC meaning is
        /// carried only by the property key.
        /// </summary>
        public void TrackNdrWarningDisplayed(DateTimeOffset ndrReceivedDate)
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactNdrWarning,
                    EventAction.View
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        1,
                        EventUserType.HealthcareProfessional,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.DisplayNdrReceivedDateUtc,
                        ndrReceivedDate.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss"))
            );
        }

        /// <summary>
        /// Server-side Call event with user type System and leading integer 1. It records only
        /// counts and whether the search was an email address, not the search text.
        /// </summary>
        public void TrackDirectorySearch(int searchTermsCount, bool isEmailAddressSearch, int matchingContactsCount)
        {
            _Track(
                UserAnalyticsEvent.CreateForServer(
                    EventObjectName.ClinicianContactSearch,
                    EventAction.Call
                ),
                AnalyticsProperties
                    .CreateWithGlobalProperties(
                        1,
                        EventUserType.System,
                        EventUserLoggedInStatus.LoggedIn)
                    .AddProperty(Properties.SearchTermsCount, searchTermsCount)
                    .AddProperty(Properties.IsEmailAddressSearch, isEmailAddressSearch)
                    .AddProperty(Properties.MatchingContactsCount, matchingContactsCount)
            );
        }

        /// <summary>
        /// hasInstitution is stored as HasOrganisation and hasNotes as WithNote. The nullable
        /// responseTime and lastEmailSent are passed through, so null stays distinct from 0.
        /// </summary>
        public void TrackContactBrowserSend(
            int selectedIndex,
            bool hasDisplayName,
            bool hasInstitution,
            bool hasService,
            bool hasNotes,
            bool withContactActivity,
            double? responseTime,
            double? lastEmailSent)
        {
            var props = DefaultProperties
                .AddProperty(Properties.PositionOfSelectedContactInResults, selectedIndex)
                .AddProperty(Properties.HasDisplayName, hasDisplayName)
                .AddProperty(Properties.HasOrganisation, hasInstitution)
                .AddProperty(Properties.HasService, hasService)
                .AddProperty(Properties.WithNote, hasNotes)
                .AddProperty(Properties.WithContactActivity, withContactActivity)
                .AddProperty(Properties.ResponseTime, responseTime)
                .AddProperty(Properties.LastEmailSent, lastEmailSent);

            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactSend,
                    EventObjectType.Button,
                    EventAction.Click
                ),
                props
            );
        }

        /// <summary>
        /// Uses the Select action on a ListItem and starts from CreateWithGlobalProperties with 4,
        /// unlike the send event above, which uses DefaultProperties. It adds the monthly message
        /// count, campaign address and frequent-contact flag but has no notes flag.
        /// </summary>
        public void TrackContactBrowserContactSelect(
            int selectedIndex,
            bool hasDisplayName,
            bool hasInstitution,
            bool hasService,
            bool withContactActivity,
            double? responseTime,
            double? lastEmailSent,
            int? numberOfMessagesSentInLastMonth,
            string activeCampaignEmailAddress,
            bool isFrequentlyContacted)
        {
            var props = AnalyticsProperties
                .CreateWithGlobalProperties(4,
                    EventUserType.HealthcareProfessional,
                    EventUserLoggedInStatus.LoggedIn)
                .AddProperty(Properties.PositionOfSelectedContactInResults, selectedIndex)
                .AddProperty(Properties.HasDisplayName, hasDisplayName)
                .AddProperty(Properties.HasOrganisation, hasInstitution)
                .AddProperty(Properties.HasService, hasService)
                .AddProperty(Properties.WithContactActivity, withContactActivity)
                .AddProperty(Properties.ResponseTime, responseTime)
                .AddProperty(Properties.LastEmailSent, lastEmailSent)
                .AddProperty(Properties.CountMessagesSentInLastMonth, numberOfMessagesSentInLastMonth)
                .AddProperty(Properties.ActiveCampaignEmailAddress, activeCampaignEmailAddress)
                .AddProperty(Properties.IsFrequentlyContacted, isFrequentlyContacted);

            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactSelect,
                    EventObjectType.ListItem,
                    EventAction.Select
                ),
                props
            );
        }

        /// <summary>
        /// Link click with DefaultProperties only. It does not record which contact's website was
        /// opened.
        /// </summary>
        public void TrackOpenedContactWebsiteUrl()
        {
            _Track(
                UserAnalyticsEvent.CreateForDesktop(
                    EventObjectName.ClinicianContactWebsiteUrl,
                    EventObjectType.Link,
                    EventAction.Click
                ),
                DefaultProperties
            );
        }
    }
}
