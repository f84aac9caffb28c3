namespace Valvirel.Library.Extensions.Analytics;

/// <summary>
/// Value sets used to describe analytics events. Enums marked "Do not change values" rely on member
/// order for their underlying numbers: inserting or reordering members renumbers everything after
/// that point.
/// </summary>
public static class AnalyticPropertyValue
{
    public enum FloreyEnrolmentOrigin
    {
        //Do not change values
        Compose,
        BatchMessaging,
        FloreyPreview
    }

    public enum ScheduleType
    {
        //Do not change values
        Now,
        Custom,
        SmartDelay
    }

    public enum AttachmentType
    {
        //Do not change values
        Image,
        Document
    }

    public enum AttachmentUserType
    {
        //Do not change values
        HealthcareProfessional,
        Patient
    }

    /// <summary>
    /// This enum carries no ordering warning, but it is still a plain enum: reordering its members
    /// renumbers them.
    /// </summary>
    public enum AppOrigin
    {
        BrowseButton,
        Compose,
        ComposePrompt,
        Conversation,
        FolderSummary,
        InboxTitleBar,
        PreviewButton,
        QuickReply,
        TemplateBrowser,
        TemplateSelector,
        ToolbarMenu,
        ComposeHighlightOverlay,
        Desktop,
        DesktopPatientThread,
        PatientSummary,
        AppUi,
        ChainMessageQuickReply,
        Pearl,
        ClinicalSystem,
        AccompanyingMessage,
        SelfBookTrigger,
        MessageTabTemplateBrowserEnterTemplateSearch,
        MessageTemplateSelectorCreateTemplate,
        MessageTemplateSelector,
        MessageTemplateSelectorBrowseIcon,
        TpAscription,
        MessagingHubDetailsPanel,
        Toolbar,
        OrgSwitchModal,
        chain_bottomLeft,
    }

    public enum FloreyEnrolmentCompletionType
    {
        //Do not change values
        ValidationFailure, // User gave the wrong DOB
        CompletedSuccessfully, // User has given the right DOB and answered the yes/no questions
        /// <summary>
        /// The 20-minute figure comes from this comment only; nothing in this code applies it.
        /// </summary>
        TimedOut // User took long that the timeout (20 mins) happened
    }

    public enum ProductOrigin
    {
        SimpleMessage,
        BookingLink,
        Questionnaire,
        VaccineRecall,
        ClinicianMessage,
        ConditionSelfBook,
        ConditionQuestionnaire,
        Unknown,
        None,
        Chain,
    }

    public enum ConversationAction
    {
        //Do not change values
        ReplyAndSave,
        MarkAsDone,
        Assign,
        SaveToRecord,
        Reopen,
        Archive,
        Reply,
        Unarchive,
    }

    public enum FloreyType
    {
        //Do not change values
        Other,
        ValvirelFlorey,
        CustomFlorey
    }

    public enum MessageType
    {
        Email,
        NhsApp,
        Sms
    }

    public enum ClientApp
    {
        Unknown,
        App,
        Web,
        Mobile,
        None,
        Chain,
        Fleming,
        MobileApp,
    }

    /// <summary>
    /// True only for NhsSingleSignOn, OrganisationToken and OrganisationSingleSignOn. Email,
    /// Passwordless and CrossDeviceLogin return false, and so would any new member until it is
    /// added here.
    /// </summary>
    public static bool IsSingleSignOnLoginMethod(this LoginMethod loginMethod)
        => loginMethod is LoginMethod.NhsSingleSignOn or LoginMethod.OrganisationToken or LoginMethod.OrganisationSingleSignOn;

    public enum LoginMethod
    {
        //Do not change values
        Email,
        NhsSingleSignOn,
        OrganisationSingleSignOn,
        OrganisationToken,
        Passwordless,
        CrossDeviceLogin
    }

    public enum PatientConversationUpdateType
    {
        //Do not change values
        Done,
        ReOpen,
        Assign,
        PatientMatch,
        MarkAsUnread,
        MarkAsUrgent,
        MarkAsNonUrgent,
        AddNote
    }

    public enum PatientLoginType
    {
        //Do not change values
        NhsApp,
        NhsLogin,
        DateOfBirth
    }
    
    public enum PatientConversationAttachmentAction
    {
        //Do not change values
        Download,
        View
    }

    public enum PatientType
    {
        //Do not change values
        TestPatient,
        RealPatient
    }

    public enum EmailContext
    {
        ExternalEmail,
        ContactBrowser
    }
}
