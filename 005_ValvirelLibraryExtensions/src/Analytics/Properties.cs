/*
 * Holds the string keys used as analytics property names, in two forms. The first block is
 * compile-time constants written as literals or taken from nameof, so each key has exactly the
 * casing and spacing of its literal: some PascalCase, some with spaces, one camelCase. The second
 * block is static readonly fields, each initialized by calling _FormatWithFirstLetterLowercase
 * with no argument. The compiler passes the field's own name through CallerMemberNameAttribute,
 * and the helper lowers its first letter, so AccessType holds "accessType". Because those keys
 * come from the identifiers, renaming a readonly field also changes the string it carries.
 */
using System.Runtime.CompilerServices;

namespace Valvirel.Library.Extensions.Analytics
{
    /// <summary>
    /// A static class, so it has no instances and every member is reached through the type name.
    /// The class is not partial, so these two blocks make up every key it defines. A consumer
    /// compares against these strings character for character, so the casing of each key is part of
    /// its identity: "Reason" and "reason" would be different keys.
    /// </summary>
    public static class Properties
    {
        /// <summary>
        /// The value "ConversationId" does not match the field name, and it is PascalCase. That
        /// makes it a different key from the camelCase "clinicianConversationId",
        /// "emailConversationId" and "workspaceConversationId" in the computed block. As a const,
        /// its literal is copied into any assembly that references it at compile time, so changing
        /// it takes effect in a consumer only after that consumer is rebuilt.
        /// </summary>
        public const string LegacyConversationId = "ConversationId";
        /// <summary>
        /// This is a PascalCase key, "CurrentPatientId", and it is unrelated to the computed
        /// IsCurrentPatient, which holds "isCurrentPatient". The two differ in case and in wording,
        /// so matching one never matches the other.
        /// </summary>
        public const string CurrentPatientId = "CurrentPatientId";
        /// <summary>
        /// These desktop keys contain spaces ("Window Title", "Menu Item", "Dialog Title"). A C#
        /// identifier cannot contain a space, so keys like these can only be written as literals
        /// and could not come from the CallerMemberName helper below.
        /// </summary>
        public const string DesktopWindowTitleProperty = "Window Title";
        /// <summary>
        /// nameof turns the identifier into a constant string with its casing unchanged, so the
        /// value is "ContentRenderTimeMs". Compare TimeToRenderMs further down, which holds
        /// "timeToRenderMs". Like the computed fields, a nameof key changes when the field is
        /// renamed, but unlike them it stays a true constant that can be used in case labels and
        /// attribute arguments.
        /// </summary>
        public const string ContentRenderTimeMs = nameof(ContentRenderTimeMs);
        public const string DesktopMenuItemProperty = "Menu Item";
        /// <summary>
        /// The value is "Dialog Title" even though the identifier says Item. The key that is
        /// emitted is the literal, not the name.
        /// </summary>
        public const string DesktopDialogItemProperty = "Dialog Title";

        /// <summary>
        /// The key is the PascalCase "IsEnabled". The computed block has no lowercase "isEnabled"
        /// counterpart, so code that matches on this key sees only this exact spelling.
        /// </summary>
        public const string BooleanIsEnabled = "IsEnabled";

        /// <summary>
        /// This key is a sentence-case phrase with spaces, "Template sending method", rather than
        /// an identifier-style name.
        /// </summary>
        public const string TemplateSendMethod = "Template sending method";
        /// <summary>
        /// "Batch" and "Individual SMS" are plain literals kept next to TemplateSendMethod. They
        /// are distinct from the computed IsBatch key, which holds "isBatch".
        /// </summary>
        public const string TemplateSendMethodBatch = "Batch";
        public const string TemplateSendMethodSms = "Individual SMS";

        /// <summary>
        /// The value is "FolderType" even though the identifier says FolderName. It differs from
        /// the computed FolderName ("folderName") and SubFolderName ("subFolderName"). It also
        /// differs from "SubfolderType" on the line below, which spells folder with a lowercase f;
        /// that exact casing is part of the key.
        /// </summary>
        public const string PatientThreadFolderNameProperty = "FolderType";
        public const string PatientThreadFolderIsColleaguesFolderProperty = "IsColleaguesFolder";
        public const string PatientThreadSubfolderNameProperty = "SubfolderType";
        /// <summary>
        /// "User Group" and "Folder Section" contain spaces, like the desktop keys, so they stay as
        /// literals.
        /// </summary>
        public const string PatientThreadUserGroupNameProperty = "User Group";
        public const string PatientThreadFolderSectionNameProperty = "Folder Section";

        /// <summary>
        /// These three use nameof, so their values are the PascalCase identifiers "ReasonTitle",
        /// "TimeInViewMs" and "WorkDurationMs". The computed block uses the lowercase-first style
        /// for similar names, so Reason holds "reason" and ReadTimeMs holds "readTimeMs", while
        /// these keep their capital first letter.
        /// </summary>
        public const string ReasonTitle = nameof(ReasonTitle);
        public const string TimeInViewMs = nameof(TimeInViewMs);
        public const string WorkDurationMs = nameof(WorkDurationMs);
        /// <summary>
        /// The literal "isQuestionnairePreview" already has the shape the helper below would
        /// produce. Declaring it as a const still allows its use in constant-only places such as
        /// switch case labels, where the readonly fields cannot appear.
        /// </summary>
        public const string IsQuestionnairePreview = "isQuestionnairePreview";

        /// <summary>
        /// The literal keeps the uppercase acronym, "EMRRole". If this were a computed field, the
        /// name EmrRole would instead give "emrRole", because the helper reads the identifier and
        /// changes only its first character.
        /// </summary>
        public const string EmrRole = "EMRRole";


        /// <summary>
        /// Builds a key from a member name. When a caller omits the argument,
        /// CallerMemberNameAttribute makes the compiler supply the name of the calling member; in a
        /// field initializer that is the field's name, so AccessType passes "AccessType". The
        /// method returns that name with only its first character lowercased. It is private, so the
        /// readonly initializers in this class are its only callers. It reads and writes no static
        /// state, so the order in which the initializers run cannot change any result.
        /// </summary>
        private static string _FormatWithFirstLetterLowercase([CallerMemberNameAttribute]string value = null)
        {
            // A null value can only arrive if a caller passes null explicitly, because the
            // attribute fills in a name whenever the argument is omitted. The check turns that
            // case into an empty result instead of an exception from indexing.
            if (value == null)
            {
                return "";
            }

            // Lowercases character 0 and appends the rest unchanged using Substring(1). For
            // example, "UiResponseTimeMs" becomes "uiResponseTimeMs", and
            // "AppointmentTimestampUTC" becomes "appointmentTimestampUTC" with the trailing UTC
            // left as is. For a one-letter name such as "X", Substring(1) returns an empty string
            // and the result is "x". The value must not be empty, since character 0 is read.
            // ToLowerInvariant ignores the current culture, so "IsUrgent" gives "isUrgent" even
            // under a Turkish culture, where a culture-aware lowering of "I" would produce a
            // dotless i.
            return $"{char.ToLowerInvariant(value[0])}{value.Substring(1)}";
        }
        /// <summary>
        /// This is the first computed key. The value depends on a method call, so the field is
        /// static readonly rather than const. These fields cannot appear in case labels, attribute
        /// arguments or default parameter values, and consumers read them at run time rather than
        /// copying them at compile time. The class declares no static constructor, so the runtime
        /// may run all of these initializers at any point before the first static field access.
        /// </summary>
        public static readonly string AccessType = _FormatWithFirstLetterLowercase();
        public static readonly string AccountUserRole = _FormatWithFirstLetterLowercase();
        public static readonly string Action = _FormatWithFirstLetterLowercase();
        public static readonly string ActionByValvirelEmployeeEmail = _FormatWithFirstLetterLowercase();
        public static readonly string ActionByUserId = _FormatWithFirstLetterLowercase();
        public static readonly string ActionByWorkspaceId = _FormatWithFirstLetterLowercase();
        public static readonly string ActionSelected = _FormatWithFirstLetterLowercase();
        public static readonly string ActionType = _FormatWithFirstLetterLowercase();
        public static readonly string ActiveCampaignEmailAddress = _FormatWithFirstLetterLowercase();
        public static readonly string AdminUser = _FormatWithFirstLetterLowercase();
        public static readonly string AgreementDescription = _FormatWithFirstLetterLowercase();
        public static readonly string AgreementId = _FormatWithFirstLetterLowercase();
        public static readonly string AgreementType = _FormatWithFirstLetterLowercase();
        public static readonly string AppOrigin = _FormatWithFirstLetterLowercase();
        public static readonly string AppointmentId = _FormatWithFirstLetterLowercase();
        public static readonly string AppointmentAmendmentBlockedReason = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// The suffix keeps its written casing, so this key ends in "Utc"
        /// ("appointmentAmendmentDeadlineUtc"). AppointmentTimestampUTC further down ends in "UTC".
        /// The spelling of an identifier fixes the key, so the two suffix styles emit different
        /// text.
        /// </summary>
        public static readonly string AppointmentAmendmentDeadlineUtc = _FormatWithFirstLetterLowercase();
        public static readonly string AppointmentAmendmentDeadlineOption = _FormatWithFirstLetterLowercase();
        public static readonly string AppointmentAmendmentOption = _FormatWithFirstLetterLowercase();
        public static readonly string AppointmentTimePrecisionOption = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// UsesSlotsTable sits among the Appointment entries out of alphabetical order. Each
        /// initializer depends only on its own field name, so where a field is placed has no effect
        /// on the string it holds.
        /// </summary>
        public static readonly string UsesSlotsTable = _FormatWithFirstLetterLowercase();
        public static readonly string AppointmentTemplateTypeOption = _FormatWithFirstLetterLowercase();
        public static readonly string AppointmentAvailabilityDays = _FormatWithFirstLetterLowercase();
        public static readonly string AppointmentReminderId = _FormatWithFirstLetterLowercase();
        public static readonly string AppointmentReminderMessageType = _FormatWithFirstLetterLowercase();
        public static readonly string AppointmentRequestReason = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// This key gives "appointmentTimestampUTC"; only the leading A changes. Renaming the field
        /// to AppointmentTimestampUtc would change the emitted key to "appointmentTimestampUtc".
        /// </summary>
        public static readonly string AppointmentTimestampUTC = _FormatWithFirstLetterLowercase();
        public static readonly string AppointmentType = _FormatWithFirstLetterLowercase();
        public static readonly string AssigneeTeamId = _FormatWithFirstLetterLowercase();
        public static readonly string AssigneeTeamName = _FormatWithFirstLetterLowercase();
        public static readonly string AssigneeTeamType = _FormatWithFirstLetterLowercase();
        public static readonly string AssigneeType = _FormatWithFirstLetterLowercase();
        public static readonly string AssigneeUserId = _FormatWithFirstLetterLowercase();
        public static readonly string AssigneeUserRole = _FormatWithFirstLetterLowercase();
        public static readonly string AttachmentContext = _FormatWithFirstLetterLowercase();
        public static readonly string AttachmentFileTypes = _FormatWithFirstLetterLowercase();
        public static readonly string AttachmentId = _FormatWithFirstLetterLowercase();
        public static readonly string AttachmentListId = _FormatWithFirstLetterLowercase();
        public static readonly string AttachmentSize = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// AttachmentSize, AttachmentSizeKb and AttachmentSizeMb produce three separate keys:
        /// "attachmentSize", "attachmentSizeKb" and "attachmentSizeMb". Nothing here converts
        /// between them.
        /// </summary>
        public static readonly string AttachmentSizeKb = _FormatWithFirstLetterLowercase();
        public static readonly string AttachmentSizeMb = _FormatWithFirstLetterLowercase();
        public static readonly string AttachmentType = _FormatWithFirstLetterLowercase();
        public static readonly string AttachmentUserType = _FormatWithFirstLetterLowercase();
        public static readonly string AverageOpenMessageRateDay = _FormatWithFirstLetterLowercase();
        public static readonly string AverageResponseMessageRateDay = _FormatWithFirstLetterLowercase();
        public static readonly string BatchId = _FormatWithFirstLetterLowercase();
        public static readonly string BookableTimePeriodStartTimestampUTC = _FormatWithFirstLetterLowercase();
        public static readonly string BookingId = _FormatWithFirstLetterLowercase();
        public static readonly string BulkInviteId = _FormatWithFirstLetterLowercase();
        public static readonly string CanReplyFromWeb = _FormatWithFirstLetterLowercase();
        public static readonly string CancellationStatus = _FormatWithFirstLetterLowercase();
        public static readonly string CancellationRequestTimestampUTC = _FormatWithFirstLetterLowercase();
        public static readonly string ChangeDescription = _FormatWithFirstLetterLowercase();
        public static readonly string ChangeRequestType = _FormatWithFirstLetterLowercase();
        public static readonly string ClinicianContactId = _FormatWithFirstLetterLowercase();
        public static readonly string ContactId = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// This gives "clinicianConversationId". It is not the same as LegacyConversationId, whose
        /// literal is "ConversationId".
        /// </summary>
        public static readonly string ClinicianConversationId = _FormatWithFirstLetterLowercase();
        public static readonly string CompletionType = _FormatWithFirstLetterLowercase();
        public static readonly string CompletionPeriod = _FormatWithFirstLetterLowercase();
        public static readonly string ConditionId = _FormatWithFirstLetterLowercase();
        public static readonly string ConditionName = _FormatWithFirstLetterLowercase();
        public static readonly string ContactAlreadyExists = _FormatWithFirstLetterLowercase();
        public static readonly string ContactType = _FormatWithFirstLetterLowercase();
        public static readonly string ContactsWithNoService = _FormatWithFirstLetterLowercase();
        public static readonly string ContentClassificationList = _FormatWithFirstLetterLowercase();
        public static readonly string ContentLength = _FormatWithFirstLetterLowercase();
        public static readonly string Context = _FormatWithFirstLetterLowercase();
        public static readonly string ConversationDescription = _FormatWithFirstLetterLowercase();
        public static readonly string ConversationRequestType = _FormatWithFirstLetterLowercase();
        public static readonly string ConversationStartTimestampUTC = _FormatWithFirstLetterLowercase();
        public static readonly string ConversationUrlId = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// The Count entries all start with an uppercase C in the identifier and so all produce
        /// keys that begin with "count", such as "countAccepted" and "countAttachmentImage".
        /// </summary>
        public static readonly string CountAccepted = _FormatWithFirstLetterLowercase();
        public static readonly string CountAttachment = _FormatWithFirstLetterLowercase();
        public static readonly string CountAttachmentImage = _FormatWithFirstLetterLowercase();
        public static readonly string CountAttempt = _FormatWithFirstLetterLowercase();
        public static readonly string CountAutoApprovedRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountBookableTimePeriod = _FormatWithFirstLetterLowercase();
        public static readonly string CountCannotReadDobErrorRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountContactNumberTooLongErrorRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountDeceasedPatientRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountDobInFutureRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountDuplicatePatientRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountEmailAddressScan = _FormatWithFirstLetterLowercase();
        public static readonly string CountEmailMessage = _FormatWithFirstLetterLowercase();
        public static readonly string CountErrorRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountFragment = _FormatWithFirstLetterLowercase();
        public static readonly string CountFromOrganisationMessageSent = _FormatWithFirstLetterLowercase();
        public static readonly string CountItemsInConversation = _FormatWithFirstLetterLowercase();
        public static readonly string CountInvalidPatientIdentifierRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountInvalidEmailAddressRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountMessage = _FormatWithFirstLetterLowercase();
        public static readonly string CountMessageScheduled = _FormatWithFirstLetterLowercase();
        public static readonly string CountMessagesSentInLastMonth = _FormatWithFirstLetterLowercase();
        public static readonly string CountMissingDobErrorRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountMissingPatientIdentifierRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountMultipleContactNumbersRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountMultipleEmailAddressesRow = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// This gives "countNextDayBookableTimePeriod". The NextDayBookableTimePeriodsCount field
        /// near the end of the class gives "nextDayBookableTimePeriodsCount". The two strings
        /// differ in word order and plurality, so they are separate keys. The same holds for the
        /// NextWorkingDay, NextWeek and NextMonth pairs.
        /// </summary>
        public static readonly string CountNextDayBookableTimePeriod = _FormatWithFirstLetterLowercase();
        public static readonly string CountNextMonthBookableTimePeriod = _FormatWithFirstLetterLowercase();
        public static readonly string CountNextWeekBookableTimePeriod = _FormatWithFirstLetterLowercase();
        public static readonly string CountNextWorkingDayBookableTimePeriod = _FormatWithFirstLetterLowercase();
        public static readonly string CountNhsAdviceLink = _FormatWithFirstLetterLowercase();
        public static readonly string CountNhsAppMessage = _FormatWithFirstLetterLowercase();
        public static readonly string CountNotAccepted = _FormatWithFirstLetterLowercase();
        public static readonly string CountOnlinePracticeStaff = _FormatWithFirstLetterLowercase();
        public static readonly string CountPatientMessageOutbound = _FormatWithFirstLetterLowercase();
        public static readonly string CountPatientMessageInbound = _FormatWithFirstLetterLowercase();
        public static readonly string CountParticipants = _FormatWithFirstLetterLowercase();
        public static readonly string CountRecentlyContacted = _FormatWithFirstLetterLowercase();
        public static readonly string CountReminderMessage = _FormatWithFirstLetterLowercase();
        public static readonly string CountQuestion = _FormatWithFirstLetterLowercase();
        public static readonly string CountReplyLink = _FormatWithFirstLetterLowercase();
        public static readonly string CountResult = _FormatWithFirstLetterLowercase();
        public static readonly string CountSearchTerm = _FormatWithFirstLetterLowercase();
        public static readonly string CountSiteName = _FormatWithFirstLetterLowercase();
        public static readonly string CountSkippedRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountSlotType = _FormatWithFirstLetterLowercase();
        public static readonly string CountSmsMessage = _FormatWithFirstLetterLowercase();
        public static readonly string CountSnomedCode = _FormatWithFirstLetterLowercase();
        public static readonly string CountSuccessRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountSuggestedContacts = _FormatWithFirstLetterLowercase();
        public static readonly string CountTotal = _FormatWithFirstLetterLowercase();
        public static readonly string CountTotalMessageSent = _FormatWithFirstLetterLowercase();
        public static readonly string CountTotalRow = _FormatWithFirstLetterLowercase();
        public static readonly string CountUserTag = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// This gives "countClinicianGroupId". Its position at the end of the Count entries has no
        /// effect on its value.
        /// </summary>
        public static readonly string CountClinicianGroupId = _FormatWithFirstLetterLowercase();
        public static readonly string CreateAccountFor = _FormatWithFirstLetterLowercase();
        public static readonly string CustomQuestionnaireId = _FormatWithFirstLetterLowercase();
        public static readonly string CustomQuestionnaireQuestionId = _FormatWithFirstLetterLowercase();
        public static readonly string CustomQuestionnaireQuestionType = _FormatWithFirstLetterLowercase();
        public static readonly string CustomQuestionnaireVersionId = _FormatWithFirstLetterLowercase();
        public static readonly string CustomQuestionnaireVersionNumber = _FormatWithFirstLetterLowercase();
        public static readonly string CustomMessageLength = _FormatWithFirstLetterLowercase();
        public static readonly string DealId = _FormatWithFirstLetterLowercase();
        public static readonly string DealName = _FormatWithFirstLetterLowercase();
        public static readonly string DeclineSnomedCode = _FormatWithFirstLetterLowercase();
        public static readonly string DefaultAppointmentAvailabilityDays = _FormatWithFirstLetterLowercase();
        public static readonly string DisplayNameChanged = _FormatWithFirstLetterLowercase();
        public static readonly string DisplayNameScore = _FormatWithFirstLetterLowercase();
        public static readonly string DisplayNdrReceivedDateUtc = _FormatWithFirstLetterLowercase();
        public static readonly string DocumentId = _FormatWithFirstLetterLowercase();
        public static readonly string DuplicateColumn = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// The Reward entries sit among the D and E names. Declaration order does not matter here
        /// because no initializer refers to another field.
        /// </summary>
        public static readonly string RewardEventName = _FormatWithFirstLetterLowercase();
        public static readonly string RewardTimestampUtc = _FormatWithFirstLetterLowercase();
        public static readonly string RewardUserRole = _FormatWithFirstLetterLowercase();
        public static readonly string EmailAddressScore = _FormatWithFirstLetterLowercase();
        public static readonly string EmailAddressSource = _FormatWithFirstLetterLowercase();
        public static readonly string EmailContactId = _FormatWithFirstLetterLowercase();
        public static readonly string EmailConversationId = _FormatWithFirstLetterLowercase();
        public static readonly string EmailDomain = _FormatWithFirstLetterLowercase();
        public static readonly string EnabledSaveToMedicalRecord = _FormatWithFirstLetterLowercase();
        public static readonly string EnrolmentId = _FormatWithFirstLetterLowercase();
        public static readonly string EnrolmentTimestampUtc = _FormatWithFirstLetterLowercase();
        public static readonly string ErrorReason = _FormatWithFirstLetterLowercase();
        public static readonly string ErrorType = _FormatWithFirstLetterLowercase();
        public static readonly string ExactEmailMatch = _FormatWithFirstLetterLowercase();
        public static readonly string ExternalReferrer = _FormatWithFirstLetterLowercase();
        public static readonly string FileExtension = _FormatWithFirstLetterLowercase();
        public static readonly string FilterLimit = _FormatWithFirstLetterLowercase();
        public static readonly string FloreyEnrolmentOrigin = _FormatWithFirstLetterLowercase();
        public static readonly string FloreyName = _FormatWithFirstLetterLowercase();
        public static readonly string FloreyType = _FormatWithFirstLetterLowercase();
        public static readonly string FolderName = _FormatWithFirstLetterLowercase();
        public static readonly string FromHour = _FormatWithFirstLetterLowercase();
        public static readonly string GraphId = _FormatWithFirstLetterLowercase();
        public static readonly string HasActivityContent = _FormatWithFirstLetterLowercase();
        public static readonly string HasAppointmentsAvailable = _FormatWithFirstLetterLowercase();
        public static readonly string HasAttachment = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// WithDescription sits among the Has entries and gives "withDescription". Only the
        /// identifier text decides the key, not the group it sits in.
        /// </summary>
        public static readonly string WithDescription = _FormatWithFirstLetterLowercase();
        public static readonly string HasCannotParseRowError = _FormatWithFirstLetterLowercase();
        public static readonly string HasDisplayName = _FormatWithFirstLetterLowercase();
        public static readonly string HasDuplicateColumnError = _FormatWithFirstLetterLowercase();
        public static readonly string HasError = _FormatWithFirstLetterLowercase();
        public static readonly string HasEverBeenShared = _FormatWithFirstLetterLowercase();
        public static readonly string HasExactMatch = _FormatWithFirstLetterLowercase();
        public static readonly string HasExceedMaxNumberOfPatientError = _FormatWithFirstLetterLowercase();
        public static readonly string HasMissingColumnError = _FormatWithFirstLetterLowercase();
        public static readonly string HasNoPatientFoundError = _FormatWithFirstLetterLowercase();
        public static readonly string HasOrganisation = _FormatWithFirstLetterLowercase();
        public static readonly string HasPatientLinkReply = _FormatWithFirstLetterLowercase();
        public static readonly string HasService = _FormatWithFirstLetterLowercase();
        public static readonly string HasTemplate = _FormatWithFirstLetterLowercase();
        public static readonly string HasUnknownDateFormatError = _FormatWithFirstLetterLowercase();
        public static readonly string IncludedNotes = _FormatWithFirstLetterLowercase();
        public static readonly string IndexMessage = _FormatWithFirstLetterLowercase();
        public static readonly string InstitutionScore = _FormatWithFirstLetterLowercase();
        public static readonly string InternalEmail = _FormatWithFirstLetterLowercase();
        public static readonly string InternalReferrer = _FormatWithFirstLetterLowercase();
        public static readonly string InviteType = _FormatWithFirstLetterLowercase();
        public static readonly string LegalEntityId = _FormatWithFirstLetterLowercase();
        public static readonly string IsAboveToolbar = _FormatWithFirstLetterLowercase();
        public static readonly string IsValvirelUser = _FormatWithFirstLetterLowercase();
        public static readonly string IsAddressOnAllowList = _FormatWithFirstLetterLowercase();
        public static readonly string IsAppointmentAmendmentBlocked = _FormatWithFirstLetterLowercase();
        public static readonly string IsUserAdmin = _FormatWithFirstLetterLowercase();
        public static readonly string IsAssignedToSelf = _FormatWithFirstLetterLowercase();
        public static readonly string IsAssignedToVisitor = _FormatWithFirstLetterLowercase();
        public static readonly string IsAutomaticallyFired = _FormatWithFirstLetterLowercase();
        public static readonly string IsBatch = _FormatWithFirstLetterLowercase();
        public static readonly string IsCurrentOrgInPracticeGroup = _FormatWithFirstLetterLowercase();
        public static readonly string IsCurrentPatient = _FormatWithFirstLetterLowercase();
        public static readonly string IsDefaultPatientResponse = _FormatWithFirstLetterLowercase();
        public static readonly string IsDone = _FormatWithFirstLetterLowercase();
        public static readonly string IsElevatedToAdmin = _FormatWithFirstLetterLowercase();
        public static readonly string IsEmailAddressSearch = _FormatWithFirstLetterLowercase();
        public static readonly string IsExample = _FormatWithFirstLetterLowercase();
        public static readonly string IsFrequentlyContacted = _FormatWithFirstLetterLowercase();
        public static readonly string IsGskOnly = _FormatWithFirstLetterLowercase();
        public static readonly string IsGlobal = _FormatWithFirstLetterLowercase();
        public static readonly string IsLive = _FormatWithFirstLetterLowercase();
        public static readonly string IsMatched = _FormatWithFirstLetterLowercase();
        public static readonly string IsNewTemplate = _FormatWithFirstLetterLowercase();
        public static readonly string IsNewConversation = _FormatWithFirstLetterLowercase();
        public static readonly string IsOpening = _FormatWithFirstLetterLowercase();
        public static readonly string IsPostAppointmentEnabled = _FormatWithFirstLetterLowercase();
        public static readonly string IsPostPatientMessage = _FormatWithFirstLetterLowercase();
        public static readonly string IsPresetQuestionnaire = _FormatWithFirstLetterLowercase();
        public static readonly string IsPresetTemplate = _FormatWithFirstLetterLowercase();
        public static readonly string IsProxyAction = _FormatWithFirstLetterLowercase();
        public static readonly string IsRecentlyContacted = _FormatWithFirstLetterLowercase();
        public static readonly string IsReceptionFlow = _FormatWithFirstLetterLowercase();
        public static readonly string IsRecommended = _FormatWithFirstLetterLowercase();
        public static readonly string IsRedesignedToolbar = _FormatWithFirstLetterLowercase();
        public static readonly string IsRegisterFlow = _FormatWithFirstLetterLowercase();
        public static readonly string IsReply = _FormatWithFirstLetterLowercase();
        public static readonly string IsSavedOnSend = _FormatWithFirstLetterLowercase();
        public static readonly string IsSelectedOrgInPracticeGroup = _FormatWithFirstLetterLowercase();
        public static readonly string IsSingleSignOn = _FormatWithFirstLetterLowercase();
        public static readonly string IsSuspendAccessEnabled = _FormatWithFirstLetterLowercase();
        public static readonly string IsSuspendMedicalRequestOnlyEnabled = _FormatWithFirstLetterLowercase();
        public static readonly string IsTestPatient = _FormatWithFirstLetterLowercase();
        public static readonly string IsTrust = _FormatWithFirstLetterLowercase();
        public static readonly string IsTwoFactorRemembered = _FormatWithFirstLetterLowercase();
        public static readonly string IsUrgent = _FormatWithFirstLetterLowercase();
        public static readonly string IsUsingWebView2 = _FormatWithFirstLetterLowercase();
        public static readonly string IsViaConversationMessageService = _FormatWithFirstLetterLowercase();
        public static readonly string IsWeekBeforeEnabled = _FormatWithFirstLetterLowercase();
        public static readonly string IsThreeWorkingDaysBeforeEnabled = _FormatWithFirstLetterLowercase();
        public static readonly string LastEmailSent = _FormatWithFirstLetterLowercase();
        public static readonly string LoginFailureReason = _FormatWithFirstLetterLowercase();
        public static readonly string LoginMethod = _FormatWithFirstLetterLowercase();
        public static readonly string LoginType = _FormatWithFirstLetterLowercase();
        public static readonly string MatchesDisplayName = _FormatWithFirstLetterLowercase();
        public static readonly string MatchesEmailAddress = _FormatWithFirstLetterLowercase();
        public static readonly string MatchesOrganisationName = _FormatWithFirstLetterLowercase();
        public static readonly string MatchesServiceName = _FormatWithFirstLetterLowercase();
        public static readonly string MatchingContactsCount = _FormatWithFirstLetterLowercase();
        public static readonly string MedicalSystem = _FormatWithFirstLetterLowercase();
        public static readonly string MessageId = _FormatWithFirstLetterLowercase();
        public static readonly string MessageLength = _FormatWithFirstLetterLowercase();
        public static readonly string MessagePracticeStatus = _FormatWithFirstLetterLowercase();
        public static readonly string MessageEventTrigger = _FormatWithFirstLetterLowercase();
        public static readonly string MessageType = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// Acronyms written in mixed case stay as written after the first letter, so MessageUuid
        /// gives "messageUuid" and MessageId gives "messageId".
        /// </summary>
        public static readonly string MessageUuid = _FormatWithFirstLetterLowercase();
        public static readonly string MissingColumn = _FormatWithFirstLetterLowercase();
        public static readonly string NdrWarningVisible = _FormatWithFirstLetterLowercase();
        public static readonly string NewValue = _FormatWithFirstLetterLowercase();
        public static readonly string NoteLength = _FormatWithFirstLetterLowercase();
        public static readonly string NotesChanged = _FormatWithFirstLetterLowercase();
        public static readonly string NumberOfAssignments = _FormatWithFirstLetterLowercase();
        public static readonly string NumberOfSuggestedContacts = _FormatWithFirstLetterLowercase();
        public static readonly string NumberOfSuggestedInstitutions = _FormatWithFirstLetterLowercase();
        public static readonly string ObjectName = _FormatWithFirstLetterLowercase();
        public static readonly string ObjectDescription = _FormatWithFirstLetterLowercase();
        public static readonly string ObjectType = _FormatWithFirstLetterLowercase();
        public static readonly string OldValue = _FormatWithFirstLetterLowercase();
        public static readonly string OnlinePracticeStaffDate = _FormatWithFirstLetterLowercase();
        public static readonly string OptionSelected = _FormatWithFirstLetterLowercase();
        public static readonly string OrganisationChanged = _FormatWithFirstLetterLowercase();
        public static readonly string OrganisationNationalCode = _FormatWithFirstLetterLowercase();
        public static readonly string OrganisationRoleCode = _FormatWithFirstLetterLowercase();
        public static readonly string Origin = _FormatWithFirstLetterLowercase();
        public static readonly string OutgoingEmailMessageId = _FormatWithFirstLetterLowercase();
        public static readonly string Outcome = _FormatWithFirstLetterLowercase();
        public static readonly string OtherOutcomeDescription = _FormatWithFirstLetterLowercase();
        public static readonly string OtherRoleDescription = _FormatWithFirstLetterLowercase();
        public static readonly string PageOrigin = _FormatWithFirstLetterLowercase();
        public static readonly string PathwayId = _FormatWithFirstLetterLowercase();
        public static readonly string PatientListId = _FormatWithFirstLetterLowercase();
        public static readonly string PatientSelected = _FormatWithFirstLetterLowercase();
        public static readonly string PatientType = _FormatWithFirstLetterLowercase();
        public static readonly string PhoneNumberChanged = _FormatWithFirstLetterLowercase();
        public static readonly string PickedContactFromDirectory = _FormatWithFirstLetterLowercase();
        public static readonly string PositionOfSelectedContactInResults = _FormatWithFirstLetterLowercase();
        public static readonly string PostMessageSend = _FormatWithFirstLetterLowercase();
        public static readonly string PreviousDateScheduled = _FormatWithFirstLetterLowercase();
        public static readonly string ProductName = _FormatWithFirstLetterLowercase();
        public static readonly string ProductOrigin = _FormatWithFirstLetterLowercase();
        public static readonly string ProxyUser = _FormatWithFirstLetterLowercase();
        public static readonly string PreviousOutcome = _FormatWithFirstLetterLowercase();
        public static readonly string QuestionTemplateType = _FormatWithFirstLetterLowercase();
        public static readonly string QuestionnaireId = _FormatWithFirstLetterLowercase();
        public static readonly string QuestionnaireName = _FormatWithFirstLetterLowercase();
        public static readonly string QuestionnaireStatus = _FormatWithFirstLetterLowercase();
        public static readonly string QuestionnaireVersionId = _FormatWithFirstLetterLowercase();
        public static readonly string QuestionTypes = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// This gives "readTimeMs". It differs from the const TimeInViewMs, whose nameof value
        /// keeps the capital T as "TimeInViewMs".
        /// </summary>
        public static readonly string ReadTimeMs = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// This gives "reason", which is distinct from the PascalCase const ReasonTitle
        /// ("ReasonTitle").
        /// </summary>
        public static readonly string Reason = _FormatWithFirstLetterLowercase();
        public static readonly string RecipientEmailAddressHash = _FormatWithFirstLetterLowercase();
        public static readonly string RecipientOdsCode = _FormatWithFirstLetterLowercase();
        public static readonly string RecordViewOrigin = _FormatWithFirstLetterLowercase();
        public static readonly string Referrer = _FormatWithFirstLetterLowercase();
        public static readonly string RequestId = _FormatWithFirstLetterLowercase();
        public static readonly string RequestTimestampUTC = _FormatWithFirstLetterLowercase();
        public static readonly string ResourceTitle = _FormatWithFirstLetterLowercase();
        public static readonly string ResourceLink = _FormatWithFirstLetterLowercase();
        public static readonly string ResponseTime = _FormatWithFirstLetterLowercase();
        public static readonly string ResumeDate = _FormatWithFirstLetterLowercase();
        public static readonly string ScannedEmailAddressCount = _FormatWithFirstLetterLowercase();
        public static readonly string ScheduleType = _FormatWithFirstLetterLowercase();
        public static readonly string ScheduledTimestampSelected = _FormatWithFirstLetterLowercase();
        public static readonly string ScheduledTimestampUTC = _FormatWithFirstLetterLowercase();
        public static readonly string ScribeConsultationId = _FormatWithFirstLetterLowercase();
        public static readonly string SearchOrigin = _FormatWithFirstLetterLowercase();
        public static readonly string SearchStringLength = _FormatWithFirstLetterLowercase();
        public static readonly string SearchStringWordCount = _FormatWithFirstLetterLowercase();
        public static readonly string SearchTermsCount = _FormatWithFirstLetterLowercase();
        public static readonly string SelectedOrgUnreadCount = _FormatWithFirstLetterLowercase();
        public static readonly string SelfBookTriggerWord = _FormatWithFirstLetterLowercase();
        public static readonly string SendSuccess = _FormatWithFirstLetterLowercase();
        public static readonly string SendTimestampUTC = _FormatWithFirstLetterLowercase();
        public static readonly string SentPatientSms = _FormatWithFirstLetterLowercase();
        public static readonly string SentToScannedEmailAddress = _FormatWithFirstLetterLowercase();
        public static readonly string ServiceChanged = _FormatWithFirstLetterLowercase();
        public static readonly string ServiceScore = _FormatWithFirstLetterLowercase();
        public static readonly string ShareId = _FormatWithFirstLetterLowercase();
        public static readonly string SharedDirectoriesCount = _FormatWithFirstLetterLowercase();
        public static readonly string SessionId = _FormatWithFirstLetterLowercase();
        public static readonly string SlotName = _FormatWithFirstLetterLowercase();
        public static readonly string SlotTypes = _FormatWithFirstLetterLowercase();
        public static readonly string SnomedCode = _FormatWithFirstLetterLowercase();
        public static readonly string SourceType = _FormatWithFirstLetterLowercase();
        public static readonly string Specialties = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// This gives "subFolderName", with a capital F kept from the identifier. It does not equal
        /// the PatientThreadSubfolderNameProperty literal "SubfolderType".
        /// </summary>
        public static readonly string SubFolderName = _FormatWithFirstLetterLowercase();
        public static readonly string StaggerDayRange = _FormatWithFirstLetterLowercase();
        public static readonly string SuggestedContactsPercentageOfTotal = _FormatWithFirstLetterLowercase();
        public static readonly string SuggestedInstitutionsPercentageOfTotal = _FormatWithFirstLetterLowercase();
        public static readonly string TeamType = _FormatWithFirstLetterLowercase();
        public static readonly string TemplateGroup = _FormatWithFirstLetterLowercase();
        public static readonly string TemplateId = _FormatWithFirstLetterLowercase();
        public static readonly string TemplateLevel = _FormatWithFirstLetterLowercase();
        public static readonly string TemplateName = _FormatWithFirstLetterLowercase();
        public static readonly string TemplateType = _FormatWithFirstLetterLowercase();
        public static readonly string TimeSinceConversationStartedMins = _FormatWithFirstLetterLowercase();
        public static readonly string TimeTakenSec = _FormatWithFirstLetterLowercase();
        public static readonly string TimeToRenderMs = _FormatWithFirstLetterLowercase();
        public static readonly string ToHour = _FormatWithFirstLetterLowercase();
        public static readonly string ToolbarOption = _FormatWithFirstLetterLowercase();
        public static readonly string TotalNumberOfContacts = _FormatWithFirstLetterLowercase();
        public static readonly string TotalUnreadCount = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// This gives "uiResponseTimeMs". The second letter stays lowercase because it is already
        /// lowercase in the identifier; the helper lowers only character 0 and never adjusts the
        /// casing of later characters.
        /// </summary>
        public static readonly string UiResponseTimeMs = _FormatWithFirstLetterLowercase();
        public static readonly string UpdateType = _FormatWithFirstLetterLowercase();
        public static readonly string UploadType = _FormatWithFirstLetterLowercase();
        public static readonly string UrlId = _FormatWithFirstLetterLowercase();
        public static readonly string UseCase = _FormatWithFirstLetterLowercase();
        public static readonly string UserOrganisationStatus = _FormatWithFirstLetterLowercase();
        public static readonly string UserReferralId = _FormatWithFirstLetterLowercase();
        public static readonly string VaccineInviteBatchId = _FormatWithFirstLetterLowercase();
        public static readonly string VaccineInviteId = _FormatWithFirstLetterLowercase();
        public static readonly string VideoConsultationId = _FormatWithFirstLetterLowercase();
        public static readonly string WebsiteUrlChanged = _FormatWithFirstLetterLowercase();
        public static readonly string WebView2Version = _FormatWithFirstLetterLowercase();
        public static readonly string WindowHeight = _FormatWithFirstLetterLowercase();
        public static readonly string WindowWidth = _FormatWithFirstLetterLowercase();
        public static readonly string WithActivityTab = _FormatWithFirstLetterLowercase();
        public static readonly string WithAppointmentAvailability = _FormatWithFirstLetterLowercase();
        public static readonly string WithSelectClinicianOption = _FormatWithFirstLetterLowercase();
        public static readonly string WithAttachment = _FormatWithFirstLetterLowercase();
        public static readonly string WithBookingLink = _FormatWithFirstLetterLowercase();
        public static readonly string WithCategory = _FormatWithFirstLetterLowercase();
        public static readonly string WithContactActivity = _FormatWithFirstLetterLowercase();
        public static readonly string WithCustomMessageBody = _FormatWithFirstLetterLowercase();
        public static readonly string WithDisplayNameCount = _FormatWithFirstLetterLowercase();
        public static readonly string WithDeclineOption = _FormatWithFirstLetterLowercase();
        public static readonly string WithFlorey = _FormatWithFirstLetterLowercase();
        public static readonly string WithInstitutionCount = _FormatWithFirstLetterLowercase();
        public static readonly string WithMergeField = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// UsedKeyboardShortcut sits among the With entries and gives "usedKeyboardShortcut". Its
        /// place in the list has no bearing on its value.
        /// </summary>
        public static readonly string UsedKeyboardShortcut = _FormatWithFirstLetterLowercase();
        public static readonly string WithNhsAdviceLink = _FormatWithFirstLetterLowercase();
        public static readonly string WithNote = _FormatWithFirstLetterLowercase();
        public static readonly string WithPatientInitiatedFollowUpLink = _FormatWithFirstLetterLowercase();
        public static readonly string WithPatientRecord = _FormatWithFirstLetterLowercase();
        public static readonly string WithPatientResponse = _FormatWithFirstLetterLowercase();
        public static readonly string WithPathway = _FormatWithFirstLetterLowercase();
        public static readonly string WithQuestionnaire = _FormatWithFirstLetterLowercase();
        public static readonly string WithSchedule = _FormatWithFirstLetterLowercase();
        public static readonly string WithServiceCount = _FormatWithFirstLetterLowercase();
        public static readonly string WithSnomedCode = _FormatWithFirstLetterLowercase();
        public static readonly string WithStaggeredSending = _FormatWithFirstLetterLowercase();
        public static readonly string WithTemplate = _FormatWithFirstLetterLowercase();
        public static readonly string WithUnicodeCharacter = _FormatWithFirstLetterLowercase();
        public static readonly string WriteToMedicalRecordSuccess = _FormatWithFirstLetterLowercase();
        public static readonly string WorkflowId = _FormatWithFirstLetterLowercase();
        public static readonly string WorkspaceConversationId = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// This gives "isCrossOrganisation". Renaming the field would change the key emitted by
        /// every caller, because no literal is stored here.
        /// </summary>
        public static readonly string IsCrossOrganisation = _FormatWithFirstLetterLowercase();
        public static readonly string CrossOrganisationNationalCode = _FormatWithFirstLetterLowercase();
        public static readonly string HasManualAppointmentAvailabilityOverride = _FormatWithFirstLetterLowercase();
        public static readonly string DaysSinceLinkCreated = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// This gives "nextDayBookableTimePeriodsCount", which is distinct from
        /// "countNextDayBookableTimePeriod" produced by CountNextDayBookableTimePeriod.
        /// </summary>
        public static readonly string NextDayBookableTimePeriodsCount = _FormatWithFirstLetterLowercase();
        public static readonly string NextWorkingDayBookableTimePeriodsCount = _FormatWithFirstLetterLowercase();
        public static readonly string NextWeekBookableTimePeriodsCount = _FormatWithFirstLetterLowercase();
        /// <summary>
        /// This is the last computed key, "nextMonthBookableTimePeriodsCount". No initializer reads
        /// another field, so adding, removing or reordering entries changes no other key's value.
        /// </summary>
        public static readonly string NextMonthBookableTimePeriodsCount = _FormatWithFirstLetterLowercase();
    }
}
