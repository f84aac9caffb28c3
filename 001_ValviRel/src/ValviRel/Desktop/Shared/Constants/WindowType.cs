/*
 * Lists the kinds of window the desktop client can open, from sign-in and organisation choice
 * through messaging, inbox and compose views to settings, guides and notices.
 */
namespace valviRel.Desktop.Shared.Constants
{
    public enum WindowType
    {
        /// <summary>
        /// None is the value 0, so an unset WindowType reads as None rather than as a real window.
        /// </summary>
        None,
        UnsupportedChainVersion,
        InactiveInOrganisation,
        PatientSelector,
        Feedback,
        FeedbackReceptionContent,
        GuideSteps,
        About,
        Settings,
        MachineDetails,
        Disclaimer,
        Tooltips,
        TooltipsBrowser,
        TermsAndConditionsTooltip,
        LogsAndAnalyticsEvents,
        Reason,
        ReceptionStreamContentUpload,
        ReceptionStreamTemplateUpload,
        ReceptionStreamContentReview,
        ReceptionStreamManageEntities,
        LogIn,
        LoginConfirmation,
        OrganisationConfirmation,
        OrganisationSwitcher,
        UiBrowser,
        PatientThreadPatientSelector,
        PatientThreadNotification,
        PatientThreadSMSOnly,
        WelcomeGuide,
        AltatecMockPatientManager,
        ExternalEmail,
        ExternalEmailPatientSelector,
        Voip,
        RecordView,
        UnifiedInbox,
        UnifiedCompose,
        AmbientScribe,
        PromptUserToJoinWorkspace,
        Dictation,
        Directory,
        SyneNor,
        HcpCompose,
        /// <summary>
        /// Members are numbered by position, so inserting one earlier renumbers every later member.
        /// </summary>
        BrowserUpdateNotification,
    }
}
