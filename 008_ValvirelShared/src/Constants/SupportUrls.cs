/*
 * Holds help and reference addresses as public const strings. C# copies const values into every
 * assembly that reads them at build time, so an edited address reaches callers only after they are
 * rebuilt. Most point to articles on one help site, written as /en/articles/ plus a numeric id and
 * a slug. A few go to a form service, short-link hosts, a video site or a travel-health site, and
 * only SuggestNewFlorey is built from another constant.
 */
namespace valviRel.Shared.Constants;

public static class SupportUrls
{
    /// <summary>
    /// This is the root of the help site, including the /en/ language segment. The article
    /// constants repeat this prefix literally instead of appending to HomePage, so a host or
    /// language change means editing each string.
    /// </summary>
    public const string HomePage = "https://support.example/en/";

    /// <summary>
    /// This lives on a form service host rather than the help site, so moves of the help site do
    /// not affect it.
    /// </summary>
    public const string SnomedRequestForm = "https://forms.gle/WhLWuczWsniGqAUUA";

    /// <summary>
    /// Account and user-management articles run from here through UsersNotAppearingToApprove. They
    /// cover enabling staff, windows, names, signatures, sender id, approval, archiving, admin
    /// rights and new users.
    /// </summary>
    public const string EmasManagerDetailedInstructionsPage =
        "https://support.example/en/articles/2259011-how-do-i-enable-staff-in-emas-manager";

    public const string MultipleAltatecWindowsPage =
        "https://support.example/en/articles/2259055-using-multiple-altatec-web-windows";

    public const string ChangeName = "https://support.example/en/articles/2258905-the-name-on-my-valvirel-account-is-incorrect";

    public const string EditSignature =
        "https://support.example/en/articles/2259003-how-to-edit-your-signature-at-the-bottom-of-a-text-message";

    public const string SenderIdPage =
        "https://support.example/en/articles/2258970-how-to-change-the-text-sender-id-from-valvirel";

    public const string UnapprovedOrganisationUserPage =
        "https://support.example/en/articles/2290931-approving-new-users-in-your-practice";

    public const string ArchivingOldUserAccountsPage =
        "https://support.example/en/articles/2949637-archiving-old-user-accounts";

    public const string MakeUserAdmin =
        "https://support.example/en/articles/6868339-manage-practice-how-to-make-other-users-admins";

    public const string SetupNewUser = "https://support.example/en/articles/2743730-how-to-add-a-new-user";

    public const string UsersNotAppearingToApprove =
        "https://support.example/en/articles/3684792-a-new-user-hasn-t-appeared-in-my-list-of-people-to-approve";

    public const string DeliveryStateMeaning =
        "https://support.example/en/articles/2781278-what-do-sent-delivered-and-failed-mean-in-delivery-receipts";

    /// <summary>
    /// This shares article id 3399044 with MovedPractice but has a different slug, so the two
    /// strings are unequal even though the numeric id matches.
    /// </summary>
    public const string MovedPracticeLegacy =
        "https://support.example/en/articles/3399044-using-chain-when-moving-to-a-new-practice";

    public const string MovedPractice =
        "https://support.example/en/articles/3399044-how-to-access-valvirel-desktop-at-a-new-practice";

    /// <summary>
    /// SuggestNewFlorey appends an anchor to this value, so editing it changes both constants.
    /// </summary>
    public const string Florey = "https://support.example/en/articles/3542649-using-florey-questionnaires-for-qof-data-collection";
    /// <summary>
    /// This concatenation happens at build time, giving the Florey article followed by
    /// #suggest-a-new-florey-survey. The anchor only selects a heading within that page.
    /// </summary>
    public const string SuggestNewFlorey = Florey + "#suggest-a-new-florey-survey";

    /// <summary>
    /// Video consultation help begins here. VideoConsultationBrowserSupport and
    /// VideoConsultWhichBrowsersSupported are separate articles with separate ids, not variants of
    /// one page.
    /// </summary>
    public const string VideoConsultViaDesktop =
        "https://support.example/en/articles/3779225-can-i-do-video-consultations-from-my-desktop-computer";

    public const string VideoConsultationBrowserSupport =
        "https://support.example/en/articles/3809193-i-see-you-re-trying-to-join-on-an-unsupported-browser-in-a-video-consultation";

    public const string VideoConsultWhichBrowsersSupported = "https://support.example/en/articles/3790180-video-consultations-which-browsers-are-supported";

    /// <summary>
    /// Patient triage articles run from here to PatientTriageGettingStarted; the demo video among
    /// them sits on a separate host.
    /// </summary>
    public const string PatientTriageTemplateProtocol =
        "https://support.example/en/articles/4473624-patient-triage-template-protocol";

    public const string PatientIdentityVerificationHelpPage =
        "https://support.example/en/articles/4247693-patient-triage-how-does-patient-identification-work";

    /// <summary>
    /// Points at a public video site, outside the help site.
    /// </summary>
    public const string PatientTriageDemoVideo = "https://www.youtube.com/watch?v=y6L56WhsIS0";

    public const string PatientTriageResourceCentre =
        "https://support.example/en/articles/4970829-patient-triage-resource-centre";

    public const string PatientTriageGettingStarted = "https://support.example/en/articles/5448600-patient-triage-step-by-step-guide";

    public const string SmsLimitWarnings =
        "https://support.example/en/articles/4797123-what-do-the-limit-notifications-mean-in-valvirel-desktop";

    /// <summary>
    /// WhatIsAFragment here and IntroToFragments further down are two different article ids, and
    /// both slugs are about message fragments.
    /// </summary>
    public const string WhatIsAFragment =
        "https://support.example/en/articles/6922338-sms-costs-what-is-a-fragment";

    /// <summary>
    /// Three recall-status articles follow: NotInNetworkRecall, AlreadyInvitedRecall and
    /// RejectedIneligible, each covering one status named in its slug.
    /// </summary>
    public const string NotInNetworkRecall =
        "https://support.example/en/articles/5135029-accubook-what-does-not-in-network-mean-and-what-i-should-do";

    public const string AlreadyInvitedRecall =
        "https://support.example/en/articles/4837106-accubook-what-does-already-uploaded-mean-and-what-should-i-do";

    public const string RejectedIneligible =
        "https://support.example/en/articles/5634302-accubook-what-does-not-eligible-mean-and-what-should-i-do";

    public const string ValvirelPlusFaq =
        "https://support.example/en/articles/4453564-valvirel-plus-faqs";

    /// <summary>
    /// This goes through a short-link host, so its final destination is set by that redirect, not
    /// by this string.
    /// </summary>
    public const string RecordViewCaseStudy = "https://link.example/casestudy_RV1";

    public const string RecordViewFaqs = "https://support.example/en/articles/5463648-valvirel-web-record-view-faqs";

    public const string TwoFactorSecurity =
        "https://support.example/en/articles/5665430-valvirel-web-setting-up-two-factor-authentication";

    /// <summary>
    /// Self-book articles begin here. Further down, SelfBookFaceToFace and
    /// FaceToFaceAppointmentUsingBatch both use article id 6479099 with different slugs.
    /// </summary>
    public const string WhatIsSelfBook =
        "https://support.example/en/articles/7172521-self-book-an-overview-of-how-to-send-booking-links-to-patients";

    public const string SelfBookTelephoneIntroduction =
        "https://support.example/en/articles/5728510-self-book-what-is-it-and-how-does-it-work";

    public const string SelfBookFaceToFaceIntroduction =
        "https://support.example/en/articles/6295205-an-introduction-to-self-book-for-face-to-face-appointments";

    public const string SelfBookHavingProblems =
        "https://support.example/en/articles/6303035-self-book-face-to-face-appointments-having-trouble";

    /// <summary>
    /// The slug quotes the subject line of a notification email, and the article is about that
    /// email.
    /// </summary>
    public const string PatientInitiatedFollowUpEmailNotification = "https://support.example/en/articles/6463501-valvirel-web-i-have-received-a-notification-email-with-subject-a-patient-has-sent-you-a-message-in-valvirel-web";

    public const string PatientListBulkAddPatientsWithAppointments =
        "https://support.example/en/articles/5352770-valvirel-web-an-introduction-to-booking-and-scheduling-appointments";

    public const string PatientListGuide = "https://support.example/en/articles/6380375-valvirel-web-how-to-manage-my-patient-lists";

    /// <summary>
    /// Covers firewall set-up for video consultations, separate from the browser and camera
    /// troubleshooting articles nearby.
    /// </summary>
    public const string ISeeNetworkFirewallBlockingConnections = "https://support.example/en/articles/3835352-valvirel-web-how-to-configure-your-firewall-to-support-video-consultations";

    public const string ReduceAttachmentSize = "https://support.example/en/articles/4062180-how-to-reduce-the-size-of-an-attachment";

    public const string ProblemsEnablingCameraOrMicrophone =
        "https://support.example/en/articles/6436295-video-troubleshooting";

    public const string AppointmentReminderCreation =
        "https://support.example/en/articles/5216670-valvirel-appointment-reminders-why-is-my-slot-type-and-or-site-location-greyed-out";

    /// <summary>
    /// Record view articles follow. RecordViewPatients is aimed at patients, RecordViewGuide is a
    /// how-to, and RecordViewSecondaryCare covers secondary and community care; each has its own
    /// id.
    /// </summary>
    public const string RecordViewPatients = "https://support.example/en/articles/5650245-patient-support-understanding-record-view";

    public const string RecordViewGuide = "https://support.example/en/articles/5665559-record-view-how-to-guide";

    public const string RecordViewSecondaryCare =
        "https://support.example/en/articles/5665448-valvirel-web-record-view-for-secondary-and-community-care";

    public const string VideoConsultGuide =
        "https://support.example/en/articles/6370573-valvirel-web-how-to-do-a-video-consultation";

    public const string MessagePatientGuide =
        "https://support.example/en/articles/6376781-valvirel-web-how-to-send-an-sms-message-to-a-patient";

    public const string MessageGpPracticeGuide = "https://support.example/en/articles/5948485-what-is-message-gp-practice-in-valvirel-web";

    public const string SelfBookFaceToFace =
        "https://support.example/en/articles/6479099-batch-self-book-introduction-to-batch-self-book";

    /// <summary>
    /// Batch messaging articles follow, including per-system CSV instructions in CreateCSVInALTATEC
    /// and UploadInstructionSystmone and a separate page for Northern Ireland.
    /// </summary>
    public const string IntroToBatch = "https://support.example/en/articles/5595232-an-introduction-to-valvirel-batch-messaging";

    public const string BatchAccessGuide = "https://support.example/en/articles/6867587-batch-messaging-how-do-i-get-access-for-my-organisation";

    public const string GetStartedWithWeb = "https://support.example/en/articles/3951297-valvirel-web-getting-started";

    public const string CreateCSVInALTATEC = "https://support.example/en/articles/5616644-batch-messaging-how-to-create-a-csv-file-in-altatec";

    public const string NorthernIrelandBatchInstructions =
        "https://support.example/en/articles/5435103-batch-messaging-using-batch-messaging-in-northern-ireland";

    public const string UploadInstructionSystmone = "https://support.example/en/articles/5532190-batch-messaging-how-to-create-a-csv-file-in-systmone";

    /// <summary>
    /// Going by their slugs, these two cover handling Florey responses in the inbox and how
    /// batch-sent Florey answers save to records.
    /// </summary>
    public const string ManageFloreyResponse = "https://support.example/en/articles/4169393-valvirel-desktop-inbox-how-to-manage-florey-responses-in-the-inbox";

    public const string BatchFloreySaveAuto =
        "https://support.example/en/articles/6867598-batch-messaging-how-do-floreys-save-to-patient-s-records";

    public const string IntroToFragments =
        "https://support.example/en/articles/6519378-what-are-fragments-and-why-is-this-important-to-me";

    public const string FaceToFaceAppointmentUsingBatch =
        "https://support.example/en/articles/6479099-self-book-for-face-to-face-appointments-how-to-use-batch-self-book";

    /// <summary>
    /// Introduces appointment reminders. AppointmentReminderCreation, earlier, covers greyed-out
    /// slot type and site choices.
    /// </summary>
    public const string IntroductionToAppointmentReminders =
        "https://support.example/en/articles/5133683-appointment-reminders-an-introduction";

    public const string CreateYourOwnFloreyQuestionnaries =
        "https://support.example/en/articles/6560185-custom-floreys-how-to-create-your-own-custom-florey-questionnaire";

    public const string FloreyFreeAndPaid =
        "https://support.example/en/articles/4448253-florey-which-are-free-and-which-need-to-be-paid-for";

    /// <summary>
    /// SolvelinDirectoryIntroduction and SolveLinDirectoryUpload share article id 3924506 but have
    /// different slugs, so their strings differ.
    /// </summary>
    public const string SolvelinDirectoryIntroduction =
        "https://support.example/en/articles/3924506-solvelin-how-does-the-directory-work";

    public const string SolveLinDirectoryUpload =
        "https://support.example/en/articles/3924506-saved-addresses-favourites-directory-in-solvelin";

    public const string SolveLinUnassignedArticle =
        "https://support.example/en/articles/6788759-solvelin-unassigned-messages";

    public const string VideoConsultPatientSupport =
        "https://support.example/en/articles/4393053-patient-support-my-healthcare-provider-has-sent-me-a-video-link";

    public const string OutcomeRecordingConversation =
        "https://support.example/en/articles/8494612-patient-triage-outcome-recording";

    /// <summary>
    /// InstallWebview and RepairWebview open the same article and differ only in the heading anchor
    /// after the #. Moving the article therefore means updating both.
    /// </summary>
    public const string InstallWebview = "https://support.example/en/articles/9559330-how-to-resolve-a-webview2-error#h_79adfcfbce";

    public const string RepairWebview = "https://support.example/en/articles/9559330-how-to-resolve-a-webview2-error#h_8780608844";

    public const string FreeLimitExceeded =
        "https://support.example/en/articles/9929962-valvirel-lite-limits-for-community-and-mental-health-trusts";

    /// <summary>
    /// This is only the bare help-site host, with no /en/ segment or article path, unlike HomePage.
    /// </summary>
    public const string SolvelinReadOnlyInformationPage =
        "https://support.example";

    /// <summary>
    /// Triage inbox, notification and submitted-data articles sit here, apart from the earlier
    /// triage group that starts at PatientTriageTemplateProtocol.
    /// </summary>
    public const string PatientTriageRequestsInbox =
        "https://support.example/en/articles/4410732-patient-triage-how-to-manage-patient-requests-in-the-valvirel-desktop-inbox";

    public const string PatientTriageNewRequests =
        "https://support.example/en/articles/6867607-patient-triage-who-gets-notified-about-new-requests";

    public const string PatientTriageDataSubmit =
        "https://support.example/en/articles/4246197-patient-triage-what-information-do-patients-submit";

    #region Florey Support Pages

    /// <summary>
    /// Per-questionnaire reference pages start here, inside a #region that only folds them in an
    /// editor. Many slugs name the questions and SNOMED codes the questionnaire records.
    /// </summary>
    public const string AsthmaActAndRcpFlorey = "https://support.example/en/articles/3613516-florey-snomed-codes-and-questions-for-the-asthma-questionnaire";

    public const string Covid19TriagingFlorey =
        "https://support.example/en/articles/3778126-florey-questions-in-the-covid-19-triaging-questionnaire";

    public const string FluInviteFlorey =
        "https://support.example/en/articles/3705208-florey-snomed-codes-and-questions-for-the-flu-vaccine-invitation-questionnaire";

    public const string CopdGskFlorey = "https://support.example/en/articles/4542501-florey-snomed-codes-and-questions-for-copd-mrc-cat-questionnaire";

    public const string CancerMacMillanFlorey =
        "https://support.example/en/articles/5249756-florey-cancer-care-review-questionnaire-question-and-snomed-codes";

    public const string UtiTargetFlorey =
        "https://support.example/en/articles/5543483-florey-questions-for-uti-questionnaire-partnered-target";

    public const string AlcoholFlorey =
        "https://support.example/en/articles/3705222-florey-snomed-codes-and-questions-for-the-alcohol-health-audit-c-questionnaire";

    public const string BmiFlorey = "https://support.example/en/articles/5231132-florey-bmi-questionnaire";

    public const string SmokingFlorey =
        "https://support.example/en/articles/3676026-florey-snomed-codes-and-questions-for-the-smoking-status-questionnaire";

    public const string AnxietyFlorey =
        "https://support.example/en/articles/4747341-florey-snomed-codes-and-questions-for-anxiety-gad-7-questionnaire";

    /// <summary>
    /// BloodPressureSingleFlorey, BloodPressureSevenDayFlorey and BloodPressureFourDayFlorey are
    /// separate articles, and the last two slugs name 7d and 4d home monitoring.
    /// </summary>
    public const string BloodPressureSingleFlorey =
        "https://support.example/en/articles/4747378-florey-snomed-codes-and-questions-for-the-blood-pressure-questionnaire";

    public const string BloodPressureSevenDayFlorey =
        "https://support.example/en/articles/4747405-florey-snomed-codes-and-questions-for-the-blood-pressure-questionnaire-7d-home-monitoring";

    public const string BloodPressureFourDayFlorey =
        "https://support.example/en/articles/5766828-florey-snomed-codes-and-questions-for-the-blood-pressure-questionnaire-4d-home-monitoring";

    public const string CocpFlorey =
        "https://support.example/en/articles/4747321-florey-snomed-codes-and-questions-for-cocp-questionnaire";

    public const string DepressionFlorey =
        "https://support.example/en/articles/4747357-florey-snomed-codes-and-questions-for-depression-phq-9-questionnaire";

    public const string DiabetesFlorey =
        "https://support.example/en/articles/4747292-florey-snomed-codes-and-questions-for-diabetes-pre-appointment";

    public const string EthnicityFlorey =
        "https://support.example/en/articles/5231012-florey-ethnicity-questionnaire-question-and-snomed-codes";

    public const string FractureRiskFlorey =
        "https://support.example/en/articles/5450573-florey-snomed-codes-and-questions-for-frax-questionnaire";

    public const string HealthCheckFlorey =
        "https://support.example/en/articles/4747448-florey-snomed-codes-and-questions-for-health-check-questionnaire";

    public const string PopFlorey =
        "https://support.example/en/articles/5447100-florey-snomed-codes-and-questions-for-the-pop-repeat-prescription-questionnaire";

    /// <summary>
    /// From here on, the slugs no longer mention SNOMED codes, and several mention screenshots
    /// instead.
    /// </summary>
    public const string AdhdFlorey =
        "https://support.example/en/articles/6029150-florey-adult-adhd-self-report-scale-asrs-questionnaire";

    public const string PulseOximetryFlorey =
        "https://support.example/en/articles/6099640-florey-pulse-oximetry-questionnaire";

    public const string TravelVaccineFlorey =
        "https://support.example/en/articles/6103973-florey-pre-travel-questionnaire";

    public const string HrtFlorey =
        "https://support.example/en/articles/6118457-florey-hormone-replacement-therapy-hrt-review-questionnaire-screenshots";

    public const string MedicationReviewFlorey =
        "https://support.example/en/articles/6118582-florey-medication-review-questionnaire-screenshots";

    public const string BackPainFlorey =
        "https://support.example/en/articles/6166907-florey-lower-back-pain-assessment-questionnaire-with-screenshots";

    public const string CoughFlorey =
        "https://support.example/en/articles/6167155-florey-cough-assessment-questionnaire-with-screenshots";

    public const string SkinLesionFlorey =
        "https://support.example/en/articles/6277910-florey-single-skin-lesion-questionnaire-with-screenshots";

    public const string SoreThroatFlorey =
        "https://support.example/en/articles/6278100-florey-sore-throat-questionnaire-with-screenshots";

    #endregion

    /// <summary>
    /// Another short-link host, outside the help site's article scheme.
    /// </summary>
    public const string FitSampleInstructions = "https://link.example/FITinstructions";

    /// <summary>
    /// An external travel-health site, outside the help site.
    /// </summary>
    public const string TravelAdvice = "https://travelhealthpro.org.uk/countries";
}
