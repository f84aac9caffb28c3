/*
 * Defines the fixed set of object names that analytics events can refer to; because it is an enum,
 * a name not declared here fails to compile. There are no explicit values, so each member's number
 * is its position counted from zero, and adding a member anywhere but the end shifts the number of
 * every member after it. Names mostly read as a subject followed by an action or state, such as
 * ClinicianContactAdd and ClinicianContactAddCancel, with members that share a subject placed next
 * to each other.
 */
namespace Valvirel.Library.Extensions.Analytics;

/// <summary>
///     This is to reduce the complexity of documentation for event naming consistency.
///     We could change this to strings if need be after we release OR introduce an additional
///     validation that makes this the single source of truth
/// </summary>
/// <remarks>
///     Please follow our naming convention in the Instrumentation Prescription Guide.
///     If you need to add to this enum, please notify on #engineering so we can update the Notion page.
/// </remarks>
public enum EventObjectName
{
    /// <summary>
    /// Holds value 0, so default(EventObjectName), an unset field of this type, or a zero read back
    /// as this enum all come out as AmbientScribeClose.
    /// </summary>
    AmbientScribeClose,

    /// <summary>
    /// Account is 1 and AccountOrganisationLink is 2; each later member is one more than the member
    /// before it.
    /// </summary>
    Account,

    AccountOrganisationLink,

    AccountOrganisationSlack,

    AccountUserOrganisation,

    AppointmentAmendmentOption,

    AssigneeSelect,

    Attachment,

    AttachmentList,

    AttachmentListCancel,

    AttachmentUpload,

    BatchMessage,

    BatchPatientFileUpload,

    BatchPatientMessage,

    BookingTime,

    /// <summary>
    /// ClinicianContact and the members that extend its name are separate flat values; the shared
    /// prefix groups them only by name and order, not by any nesting the code can check.
    /// </summary>
    ClinicianContact,

    ClinicianContactActivitySummary,

    ClinicianContactAdd,

    ClinicianContactAddCancel,

    ClinicianContactAddConfirm,

    ClinicianContactAddContinue,

    ClinicianContactCard,

    ClinicianContactCardEditStart,

    ClinicianContactDetail,

    ClinicianContactEdit,

    ClinicianContactEditDelete,

    ClinicianContactEditDescription,

    ClinicianContactEditDetail,

    ClinicianContactEditInvalid,

    ClinicianContactEditSave,

    ClinicianContactEditSkip,

    ClinicianContactGetAllFetched,

    ClinicianContactNdrWarning,

    ClinicianContactRecentFetched,

    ClinicianContactResource,

    ClinicianContactSearch,

    ClinicianContactSearchAllFetched,

    ClinicianContactSearchClear,

    ClinicianContactSelect,

    ClinicianContactSend,

    ClinicianContactWebsiteUrl,

    ClinicianConversation,

    ClinicianConversationAction,

    ClinicianConversationAssignComplete,

    ClinicianConversationAssigneeSelect,

    ClinicianConversationFetched,

    ClinicianConversationFolder,

    ClinicianConversationPatientFilter,

    ClinicianConversationPatientMatchChange,

    ClinicianConversationPatientMatchConfirm,

    ClinicianConversationPatientMatchSearch,

    ClinicianConversationPatientMatchSelect,

    ClinicianConversationSummary,

    ClinicianConversationUnreadFilter,

    ClinicianConversationsAllFetched,

    ClinicianConversationsPageFetched,

    ClinicianEmailReply,

    ClinicianMessage,

    ClinicianMessageAttachment,

    ClinicianMessageCompose,

    ClinicianMessageDemo,

    ClinicianMessageEmailSelect,

    ClinicianMessageExternalOpen,

    ClinicianMessageExternalTemplate,

    ClinicianMessageFeedback,

    ClinicianMessageNew,

    ClinicianMessageOnboarding,

    ClinicianMessageSend,

    ClinicianMessageUseCase,

    ClinicianVideoInvite,

    /// <summary>
    /// ClinicianTwoFactorCodeMessage comes after ClinicianVideoInvite, so the order is not strictly
    /// alphabetical here; its number still comes only from its position.
    /// </summary>
    ClinicianTwoFactorCodeMessage,

    ConversationAttachment,

    ConversationAuth,

    ConversationLink,

    ConversationTwoFactorCode,

    FloreyEnrolment,

    HidePatientData,

    /// <summary>
    /// These InboxConversationPatientMatch members are distinct from the
    /// ClinicianConversationPatientMatch members above, so code that handles one set does not see
    /// the other.
    /// </summary>
    InboxConversationPatientMatchChange,

    InboxConversationPatientMatchConfirm,

    InboxConversationPatientMatchModalCancel,

    InboxConversationPatientMatchModalConfirm,

    InboxConversationPatientMatchSearch,

    InboxConversationPatientUnMatch,

    InboxConversationPatientUnMatchModalCancel,

    InboxConversationPatientUnMatchModalConfirm,

    InboxPatientTriageRequestStart,

    ManageTemplate,

    MessageResponse,

    OpenPatientInMedicalRecord,

    OrganisationFeatureFlag,

    OrganisationModule,

    OrganisationSearch,

    PatientConversation,

    PatientConversationAction,

    PatientConversationAssign,

    PatientConversationAttachmentExternalOpen,

    PatientConversationAttachmentPreview,

    PatientConversationCreate,

    PatientConversationDone,

    PatientConversationDoneModalCancel,

    PatientConversationNonUrgent,

    PatientConversationNoteAdd,

    PatientConversationOutcomeConfirm,

    PatientConversationOutcomeEdit,

    PatientConversationReopen,

    PatientConversationUrgent,

    PatientInboxOrganisationChange,

    PatientMessage,

    PatientMessageAdd,

    PatientMessageCompose,

    PatientMessageContactOption,

    PatientMessageNoSaveToRecord,

    PatientMessageRemove,

    PatientMessageResponseAdd,

    PatientMessageResponseRemove,

    PatientMessageSaveToRecord,

    PatientMessageSchedule,

    PatientMessageSend,

    PatientTriageSettingSuspend,

    PatientTriageSettingWorkingHour,

    PatientVideoInvite,

    PharmacyRegisterInterest,

    PharmacySearch,

    Questionnaire,

    QuestionnaireImport,

    QuestionnaireQuestion,

    QuestionnaireResponse,

    QuestionnaireShare,

    QuestionnaireStatus,

    QuestionnaireTemplatePreview,

    QuestionnaireTemplateView,

    RecordViewCreate,

    RecordViewOptIn,

    RecordViewRequest,

    SaveToRecord,

    ScribeInterest,

    Template,

    TemplateBrowse,

    TemplateBrowseBack,

    TemplateCreate,

    TemplateCreateCancel,

    TemplateCreateSave,

    TemplateDelete,

    TemplateEdit,

    TemplateEditCancel,

    TemplateEditSave,

    TemplateOption,

    TemplatePreview,

    TemplateRemove,

    TemplateSearch,

    TemplateSelect,

    TemplateShare,

    TemplateType,

    TemplateUpdateCancel,

    TemplateUpdateConfirm,

    ToolbarOption,

    ToolbarStatusBar,

    ToolbarTooltip,

    ToolbarTooltipClose,

    TriageOrganisationState,

    TriageRequest,

    TrustSearch,

    UpdateContactDetailsSaveChanges,

    UpgradeToPlus,

    UserAutoApproval,

    UserReferralReward,

    VideoConsultation,

    WebviewError,

    WebviewErrorContactSupport,

    WebviewErrorSupportArticle,

    /// <summary>
    /// TriageSignpost follows the Webview entries instead of sitting with the other Triage names,
    /// and takes the next number after WebviewErrorSupportArticle.
    /// </summary>
    TriageSignpost,

    /// <summary>
    /// From here the members have no blank lines and are not in alphabetical order; because they
    /// come last, the numbers of all earlier members stay unchanged.
    /// </summary>
    PatientTriageSettingRoutineCareForm,
    PatientRecordToggleOn,
    PatientRecordToggleOff,
    AttachPatientResponseCheck,
    DetachPatientResponseCheck,
    /// <summary>
    /// The Booking members from here to BookingTimeList are separate from BookingTime, which sits
    /// earlier and has a lower number.
    /// </summary>
    BookingAddConfirm,
    BookingAddStart,
    BookingAppointment,
    BookingAppointmentType,
    BookingExperimentBanner,
    BookingExperimentInlinePromptClose,
    BookingExperimentLinkAdd,
    BookingExperimentSendContinue,
    BookingInvitation,
    BookingLinkRemove,
    BookingModalClose,
    BookingResource,
    BookingSlotSave,
    BookingSlotType,
    /// <summary>
    /// C# allows the trailing comma after the last member, so a new member can be appended by
    /// adding one line.
    /// </summary>
    BookingTimeList,
}
