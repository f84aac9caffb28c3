/*
 * Defines FeatureName, a catalogue of switchable features in which each member pairs a stable
 * integer with metadata carried by attributes rather than code. Every member below None is tagged
 * with a Category attribute: Rollout or Experiment with a date string, or Configuration,
 * Operational or Paid. Most members also carry a FeatureCapability area, and some add a
 * FeatureScope, DefaultOn, AllowedForUnApprovedUser, InModule, AllowForEnvironments,
 * LogWarningOnEnabling, MinimumRequiredClientVersion, ExternallySharedFeature, AlternativeNames or
 * description attributes. The enum body holds no logic, so changing a member's attributes changes
 * only its metadata, never its numeric value.
 */
using System;
using System.Collections.Generic;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Logging;

namespace valviRel.Shared.Constants
{
    // The names in these repeated FixedLegacyFeature attributes are plain strings on the enum
    // type, not members of it, so they take no integer value and cannot be written as FeatureName
    // values. Each entry gives a name, a fixed boolean (true for some and false for others), a
    // version string or null, and a trailing string or null. Repeating one attribute on a single
    // target compiles only if that attribute allows multiple uses. Putting a name here does not
    // remove a member of the same name from the enum, and it does not add one.
    [FixedLegacyFeature("InboxConsistentFolders", true, "3.56", "IN USE!")]
    [FixedLegacyFeature("BatchGskFlorey", true, "3.75", "IN USE!")]
    [FixedLegacyFeature("FlemingPatientResponse", true, null, null)]
    [FixedLegacyFeature("SolveLinNewPracticeWelcome", true, "4.105", null)]
    [FixedLegacyFeature("SolvelinContactBrowserNationalDirectory", true, "4.109", null)]
    [FixedLegacyFeature("SolvelinContactBrowserServerSideSearch", true, "4.109", null)]
    [FixedLegacyFeature("SolvelinV1ContactBrowser", true, "4.112", null)]
    [FixedLegacyFeature("SolvelinPaginatedApiV1", true, "4.91", null)]
    [FixedLegacyFeature("SolveLinDirectorySearchPrompt", false, "3.255", null)]
    [FixedLegacyFeature("SolvelinPaginatedApi", false, "4.49", null)]
    [FixedLegacyFeature("SolvelinDevOnlyUserEmailTemplates", false, "4.65", null)]
    [FixedLegacyFeature("SolveLinToolbarContactBrowser", false, "4.86", null)]
    [FixedLegacyFeature("SolvelinComposeNationalDirectoryDev", false, "4.103", null)]
    [FixedLegacyFeature("UnifiedNavigation", true, null, null)]
    [FixedLegacyFeature("SelfBookScrapeChangeAltatecClinician", true, "4.232.52826.0", null)]
    [FixedLegacyFeature("LikelyToFailMobilesWarningInDesktop", true, "4.232", null)]
    [FixedLegacyFeature("SelfBookAppointmentAvailability", true, "4.232.56360.0", null)]
    [FixedLegacyFeature("SelfBookEnterFlowChange", true, "4.235.11938.0", null)]
    [FixedLegacyFeature("SelfBook7DaysExpiryLinks", true, "4.237.18063.0", null)]
    [FixedLegacyFeature("ScheduleSelfBookLinkNextWorkingHour", true, "4.237.35117.0", null)]
    [FixedLegacyFeature("SelfBookScrapingSkipSessionsWithAllUnBookableSlotTypes", true, "4.253.47599.0", null)]
    [FixedLegacyFeature("AppointmentRemindersScrapingAltatecRespectExclusiveScrapePeriodEnd", true, "5.21.30011.0", null)]
    [FixedLegacyFeature("SelfBookScrapingAltatecRespectExclusiveScrapePeriodEnd", true, "5.21.30011.0", null)]
    [FixedLegacyFeature("SelfBookScrapingSkipSessionsWhichStartAfterScrapePeriodEnd", true, "5.21.30011.0", null)]
    [FixedLegacyFeature("SelfBookScrapingSkipSessionsWithNoAvailableSlotsV3", true, "5.23.33684.0", null)]
    [FixedLegacyFeature("SelfBookScrapingSystmOneReFetchOrganisationDetails", true, "5.38.31685.0", null)]
    [FixedLegacyFeature("ValvirelDesktopEmbeddedUnifiedInbox", true, "5.44.47877.0", null)]
    [FixedLegacyFeature("ValvirelDesktopEmbeddedComposeParallelMode", false, "5.54.25421.0", null)]
    [FixedLegacyFeature("LogSearchPatientsMetadata", false, "5.59.55140.0", null)]
    [FixedLegacyFeature("ValvirelDesktopEmbeddedCompose", true, "5.62.1444.0", null)]
    [FixedLegacyFeature("DisplayFragmentCountV2", true, "5.64.48507.0", null)]
    [FixedLegacyFeature("Webview2DisableGpuAcceleration", false, "5.66.36301.0", null)]
    [FixedLegacyFeature("ValvirelDesktopEmbeddedUnifiedInboxParallelMode", false, "5.82.40174.0", null)]
    public enum FeatureName
    {
        // None holds 0, so default(FeatureName), an unassigned FeatureName field, or a cast from 0
        // all read as None rather than as a real feature. Every member has an explicit value, so
        // inserting, removing or reordering members never shifts another member's number. C# still
        // accepts two names with the same value, and a reused number would make them
        // indistinguishable once converted to an integer, so a new member needs a number no other
        // member holds.
        None = 0,

        [Category.Rollout("2025-05-25")]
        [DefaultOn]
        [EnumDescription("Patient Single Response")]
        [AlternativeNames("PatientSingleResponseWithImage")]
        [FeatureCapability.Compose]
        [EnumExtendedDescription("Patient single response description")]
        PatientSingleResponse = 1,

        [FeatureCapability.Inbox]
        [EnumDescription("Video Consult Desktop")]
        [AllowedForUnApprovedUser]
        [InModule]
        [DefaultOn]
        [Category.Configuration]
        VideoConsult = 2,

        [Category.Rollout("2025-05-25")]
        [DefaultOn]
        [FeatureCapability.Inbox]
        [EnumDescription("Video Consult Web")]
        [AllowedForUnApprovedUser]
        VideoConsultWeb = 3,

        [FeatureCapability.Inbox]
        [Category.Configuration]
        [EnumDescription("Video Consult - Embed Links")]
        VideoConsultEmbed = 4,

        [FeatureCapability.Inbox]
        [Category.Configuration]
        [EnumDescription("Video Consult Large Rooms")]
        VideoConsultLargeRooms = 5,

        [Category.Rollout("2025-05-25")]
        [DefaultOn]
        [AllowedForUnApprovedUser]
        [EnumDescription("Attach Documents")]
        [FeatureCapability.Compose]
        SmsAttachDocuments = 6,

        [Category.Configuration]
        [InModule]
        [EnumDescription("Batch Messaging Alpha")]
        [FeatureCapability.Compose]
        BatchMessagingAlpha = 7,

        [Category.Paid]
        [InModule]
        [EnumDescription("Batch Messaging Florey")]
        [FeatureCapability.Cohort]
        BatchMessagingFlorey = 8,

        [Category.Paid]
        [InModule]
        [EnumDescription("Appointment Reminders Alpha")]
        [FeatureCapability.Appointments]
        AppointmentRemindersAlpha = 9,

        [Category.Rollout("2025-06-25")]
        [FeatureScope.OrgOnly]
        [EnumDescription("Appointment Reminders Clinician column")]
        [FeatureCapability.Appointments]
        AppointmentReminderClinicianName = 10,

        [Category.Rollout("2025-06-25")]
        [FeatureScope.OrgOnly]
        [EnumDescription("Likely to Fail Numbers as Invalid in Batch")]
        [EnumExtendedDescription("Mobile numbers that are likely to fail to deliver won't be sent, behaving as an invalid number. Batch only")]
        [FeatureCapability.Cohort]
        LikelyToFailMobilesAsInvalidInBatch = 11,

        [Category.Experiment("2025-06-25")]
        [FeatureScope.OrgOnly]
        [EnumDescription("SEL Pilot - attempt send SMS messages via NHS App first")]
        [EnumExtendedDescription("If enabled, single (i.e. non-batch) SMS messages will (if possible) first be dispatched via the NHS App, falling back to SMS if not acknowledged within a designated timeframe")]
        [FeatureCapability.Compose]
        SendSmsViaNhsApp = 12,

        [Category.Rollout("2025-09-05")]
        [FeatureScope.OrgOnly]
        [EnumDescription("Allow workspace to customise greetings")]
        [FeatureCapability.Compose]
        CustomisedPatientGreetings = 13,

        [AlternativeNames("SMSAdviceOnly")]
        [Category.Rollout("2025-05-25")]
        [DefaultOn]
        [FeatureCapability.Inbox]
        [AllowedForUnApprovedUser]
        [EnumDescription("SMS In Patient Thread")]
        PatientThreadSMS = 14,

        [Category.Rollout("2025-05-25")]
        [DefaultOn]
        [FeatureCapability.Inbox]
        [AllowedForUnApprovedUser]
        [EnumDescription("Connected Status")]
        PatientThreadPushConnected = 15,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Compose]
        [AllowedForUnApprovedUser]
        [EnumDescription("Thread active users")]
        ThreadActiveUsers = 16,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Inbox]
        [AllowedForUnApprovedUser]
        [EnumDescription("Multiuser Collaboration")]
        MultiuserCollaboration = 17,

        [Category.Configuration]
        [AllowForEnvironments(ValvirelEnvironmentType.Local)]
        [EnumDescription("Team Messaging")]
        [FeatureCapability.Compose]
        PatientThreadTeamMessaging = 18,

        [Category.Rollout("2025-08-25")]
        [EnumDescription("Patient Initiated - Ticket Created From Note")]
        [FeatureCapability.Inbox]
        PatientThreadCreateTicketFromNote = 19,

        [Category.Configuration]
        [FeatureCapability.Content]
        [EnumDescription("VOIP")]
        Voip = 20,

        [Category.Operational]
        [FeatureCapability.Workspaces]
        DesktopOrganisationSelector = 21,

        [Category.Experiment("2025-05-25")]
        [AllowForEnvironments(ValvirelEnvironmentType.Local, ValvirelEnvironmentType.Development, ValvirelEnvironmentType.Demo)]
        [AllowedForUnApprovedUser]
        [AlternativeNames("PdsSearchDemographicsStagingOnlyForNow")]
        [EnumDescription("Pds search for Desktop Client [prototype only]")]
        [FeatureCapability.Inbox]
        PdsSearchDemographicsForDesktopClient = 22,

        [Category.Experiment("2025-05-25")]
        [AllowForEnvironments(ValvirelEnvironmentType.Local, ValvirelEnvironmentType.Development, ValvirelEnvironmentType.Demo)]
        [AllowedForUnApprovedUser]
        [EnumDescription("DesktopScreenSearchPds [prototype only]")]
        [FeatureCapability.Inbox]
        DesktopScreenSearchPds = 23,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Inbox]
        [EnumDescription("TRUSTS ONLY - Auto mark tickets for an org as done after 30 days of inaction. Clinical have only approved this for Trusts")]
        AutoMarkAsDone = 24,

        [Category.Experiment("2025-07-25")]
        [FeatureCapability.Inbox]
        PracticeGroups = 25,

        [Category.Configuration]
        [FeatureCapability.Inbox]
        DesktopInboxOrganisationSelector = 26,

        [Category.Experiment("2025-07-25")]
        [FeatureCapability.Inbox]
        DesktopPracticeGroupAssignment = 27,

        [Category.Operational]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Integrations]
        [EnumDescription("ALTATEC GPSoC via Server")]
        AltatecGPSoCServer = 28,

        [Category.Operational]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Integrations]
        AltatecPollCurrentPatientAlways = 29,

        [Category.Operational]
        [FeatureCapability.Integrations]
        [EnumDescription("ALTATEC GPSoC - GetMedicalRecord (do not enable)")]
        AltatecGPSoCGetMedicalRecord = 30,

        [Category.Operational]
        [FeatureCapability.Workspaces]
        [FeatureScope.OrgOnly]
        [EnumDescription("Trust Integration - Allows users to generate direct patient urls for trusts EMR")]
        TrustIntegrationLogin = 31,

        [Category.Operational]
        [FeatureCapability.Workspaces]
        [EnumDescription("Active Directory Integration - Login")]
        ActiveDirectoryIntegrationLogin = 32,

        [Category.Rollout("2025-05-25")]
        [AlternativeNames("VisionSnomedCodeIntegrationImprovement")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Integrations]
        [EnumDescription("Vision Medical Coding")]
        VisionIntegrationImprovement = 33,

        [Category.Operational]
        [FeatureCapability.Integrations]
        [EnumDescription("Vision Partner API integration via Server")]
        VisionPartnerApiServer = 34,

        [Category.Operational]
        [FeatureCapability.Integrations]
        [DefaultOn]
        [EnumExtendedDescription("When enabled, will lookup patient demographics from legacy API, even if partner API is enabled. This is to work partner API not providing preferred contact number.")]
        [EnumDescription("Vision Prefer legacy API for demographics")]
        VisionPreferLegacyApiForDemographics = 35,

        [Category.Operational]
        [FeatureCapability.Integrations]
        VisionV3PatientApi = 36,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Integrations]
        [EnumDescription("Integration with CITO Document Store")]
        CitoDocumentStoreIntegration = 37,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Integrations]
        [EnumDescription("Cerner EMR is integrated as org's principal system")]
        OrgPrincipalSystemCerner = 38,

        [Category.Configuration]
        [FeatureCapability.Navigation]
        [EnumDescription("Content Search")]
        ReceptionStreaming = 39,

        [Category.Configuration]
        [FeatureCapability.Navigation]
        [EnumDescription("Content Review")]
        ReceptionContentReview = 40,

        [Category.Configuration]
        [FeatureCapability.Navigation]
        [EnumDescription("Content Editor")]
        ContentEditor = 41,

        [Category.Configuration]
        [FeatureCapability.Navigation]
        [EnumDescription("Content Entity Management")]
        ContentEntityManagement = 42,

        [Category.Configuration]
        [DefaultOn]
        [FeatureCapability.Content]
        [EnumDescription("Florey")]
        Florey = 43,

        [Category.Experiment("2025-05-25")]
        [FeatureCapability.Content]
        [EnumDescription("Florey - Beta Testing (Selected Clinicians, Dummy Patients)")]
        FloreyBeta = 44,

        [Category.Experiment("2025-05-25")]
        [FeatureCapability.Content]
        [EnumDescription("Florey - Alpha Testing (valviRel Users, Dummy Patients)")]
        FloreyAlpha = 45,

        [Category.Paid]
        [InModule]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Triage Feature flag")]
        ValvirelPlusPatientTriage = 46,

        [Category.Rollout("2025-12-09")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [DefaultOn]
        [EnumDescription("Patient Triage - Split admin and medical available hours in PT settings")]
        SplitAdminAndMedicalHours = 47,

        [Category.Operational]
        [InModule]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated Inbox")]
        PatientInitiatedInbox = 48,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Inbox]
        [EnumDescription("Patient Initiated Inbox - Split Disabling Medical and Admin")]
        PatientTriageAllowAdminRequests = 49,

        [Category.Configuration]
        [InModule]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated Inbox - Solicited Appointment Booking")]
        PatientTriageSolicitedAppointmentBooking = 50,

        [Category.Configuration]
        [InModule]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated Inbox - Solicited Appointment Booking Send Link")]
        PatientTriageSolicitedAppointmentBookingSendLink = 51,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Inbox]
        [EnumDescription("Patient Initiated Inbox - Desktop Filters for Medical and Admin Requests")]
        PatientInitiatedDesktopFiltersMedicalAdminUpgrade = 52,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - NHS Login")]
        PatientInitiatedNhsLogin = 53,

        [Category.Operational]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Disable NHS App")]
        PatientInitiatedNhsAppDisable = 54,

        [Category.Paid]
        [InModule]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Triage - Reception Flow")]
        PatientTriageReceptionFlow = 55,

        [Category.Paid]
        [InModule]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Triage - Dashboards")]
        PatientTriageDashboards = 56,

        [Category.Rollout("2025-05-25")]
        [DefaultOn]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Triage - Live Assignment Dashboards")]
        PatientTriageLiveAssignmentDashboards = 57,

        [Category.Paid]
        [InModule]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Triage - Self Referral Setting")]
        PatientTriageSelfReferralSetting = 58,

        [Category.Paid]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Translations")]
        PatientInitiatedTranslations = 59,

        [Category.Configuration]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Disable Feedback Form")]
        PatientInitiatedDisableFeedbackForm = 60,

        [Category.Paid]
        [FeatureCapability.Content]
        [EnumDescription("Patient Initiated - MSK Zalrovex custom forms")]
        PatientInitiatedZalrovexMsk = 61,

        [Category.Paid]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - JALVOTEC Podiatry custom forms")]
        PatientInitiatedJalvotecPodiatry = 62,

        [Category.Paid]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - EVVIZO Breast surgery custom forms")]
        PatientInitiatedEvvizo = 63,

        [Category.Paid]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - BELNEMEX IBD custom forms")]
        PatientInitiatedBelnemexIbd = 64,

        [Category.Paid]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - EVVIZO IBD custom forms")]
        PatientInitiatedEvvizoIbd = 65,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - ZENVIREX Specialist School Nursing custom forms")]
        PatientInitiatedZenvirexSpecialistSchoolNursing = 66,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - ZENVIREX OneCall Service custom forms")]
        PatientInitiatedZenvirexOneCallService = 67,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - EVVIZO DALREREL Colorectal Oncology custom forms")]
        PatientInitiatedEvvizoDalrerelColorectalOncology = 68,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - BelvaRen Healthcare Falls Prevention custom forms")]
        PatientInitiatedBelvaRenHealthcareFallsPrevention = 69,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Central Elvitec Healthcare custom forms")]
        PatientInitiatedCentralElvitecHealthcare = 70,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Syrivex Healthcare Self Referral custom forms")]
        PatientInitiatedSyrivexHealthcareSelfReferral = 71,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Adult ADHD service custom forms")]
        PatientInitiatedAdultAdhdService = 72,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Jalvotec Orthotics custom forms")]
        PatientInitiatedJalvotecOrthotics = 73,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - ZalteRo Health Services custom forms")]
        PatientInitiatedZalteRoHealthServices = 74,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Trauma Triage EVVIZO services custom forms")]
        PatientInitiatedTraumaTriageEvvizoServices = 75,

        [Category.Rollout("2025-07-25")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [AlternativeNames("PatientInitiatedDfd")]
        [EnumDescription("Patient Initiated - Navigator for patient triage")]
        PatientInitiatedNavigator = 76,

        [Category.Rollout("2025-11-01")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Adding attributes to Navigator signposting options")]
        PatientInitiatedSignpostingAttributes = 77,

        [Category.Rollout("2026-03-01")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Use semantic matching for navigator")]
        PatientInitiatedSemanticMatching = 78,

        [Category.Operational]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Internal debug/demo custom forms")]
        PatientInitiatedDemoForms = 79,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - RALSAVIA Phlebotomy custom forms")]
        PatientInitiatedRalsaviaPhlebotomy = 80,

        // patient initiated web
        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Enable Patient Triage form for secondary care (PIFU)")]
        WebPatientLedFollowUp = 81,

        [Category.Operational]
        [FeatureCapability.Inbox]
        [EnumDescription("Web - Enable Patient-led follow up notifications via email")]
        PatientInitiatedWebEmailNotification = 82,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Custom forms")]
        PatientInitiatedCustomForms = 83,

        [Category.Experiment("2025-12-31")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Patient Initiated - Navigator Pilot")]
        PatientInitiatedNavigatorPilot = 84,

        [Category.Operational]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Allow third-party (e.g. Quantum Loop) patient triage submissions")]
        AllowThirdPartyPatientTriageSubmissions = 85,

        [Category.Operational]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Enable Email as a preferred contact method option for a patient")]
        PatientInitiatedEmailContactMethod = 86,

        [Category.Operational]
        [FeatureScope.UserOnly]
        [FeatureCapability.Inbox]
        [EnumDescription("Detailed Logging")]
        EnableVerboseLogs = 87,

        [Category.Operational]
        [FeatureCapability.Navigation]
        [EnumDescription("Desktop Diagnostics On Timer")]
        DesktopSendDiagnosticsOnTimer = 88,

        [Category.Rollout("2025-10-01")]
        [AllowedForUnApprovedUser]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Inbox]
        [EnumDescription("When enabled, hides the Solvelin option in the toolbar")]
        CombineInboxes = 89,

        [AlternativeNames("ExternalEmailUploadContactButtonTest")]
        [Category.Configuration]
        [FeatureCapability.Inbox]
        [EnumDescription("solveLin")]
        [EnumExtendedDescription("Turns on the entire solveLin feature")]
        ExternalEmail = 90,

        [Category.Rollout("2025-05-25")]
        [DefaultOn]
        [FeatureCapability.Inbox]
        [EnumDescription("solveLin - Attach Patient Record")]
        AttachPatientRecord = 91,

        [Category.Experiment("2025-07-25")]
        [FeatureCapability.Inbox]
        [EnumDescription("solveLin - Attach First")]
        [EnumExtendedDescription("If enabled then when users click on the first use case (Email referral document) then we try to get attachments from record before the user composes their email")]
        SolveLinAttachFirst = 92,

        [Category.Experiment("2025-05-25")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Inbox]
        [EnumDescription("solveLin - Disable web initiated")]
        [EnumExtendedDescription("Ensures that web users cannot see Message GP for patients of this GP practice")]
        SolveLinDisableWebInitiated = 93,

        [Category.Configuration]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Inbox]
        [EnumDescription("solveLin - Generate reply link")]
        [EnumExtendedDescription("Sends a HTML email to the recipient, including a link to the conversation and a tracking pixel for read receipts")]
        SolveLinGenerateReplyLink = 94,

        [Category.Rollout("2025-05-25")]
        [DefaultOn]
        [FeatureCapability.Inbox]
        [EnumDescription("solveLin - Assign")]
        [EnumExtendedDescription("Enables assignment in the desktop tool")]
        SolveLinAssign = 95,

        [Category.Experiment("2025-05-25")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Inbox]
        [EnumDescription("solveLin - Opt-out of message GP conversation screen")]
        [EnumExtendedDescription("If enabled, users will not be able to see a conversation with a practice in a conversation view, and will instead see the old message GP screens")]
        [AllowedForUnApprovedUser]
        SolveLinDisableMessageGPConversation = 96,

        [Category.Configuration]
        [FeatureCapability.Inbox]
        [EnumDescription("Solvelin - Allow amber list")]
        [EnumExtendedDescription("If enabled, users at the practice can send to email addresses on the amber list (non-secure NHS care providers)")]
        SolvelinAllowAmberList = 97,

        [Category.Configuration]
        [DefaultOn]
        [FeatureCapability.Inbox]
        [EnumDescription("Solvelin - Enable national directory for compose screen")]
        [EnumExtendedDescription("If enabled, the dropdown in the Solvelin compose window will have access to the whole contacts table, rather than just the user's subscribed directories")]
        SolvelinComposeNationalDirectory = 98,

        [Category.Rollout("2025-05-25")]
        [LogWarningOnEnabling(SentryAlertRoute.Inbox)]
        [FeatureCapability.Inbox]
        [EnumDescription("DO NOT USE: Old Solvelin Sandbox")]
        [EnumExtendedDescription("This is no longer used. Use UnifiedInboxSolvelinSandboxBuild instead.")]
        SolvelinSandboxWebInbox = 99,

        [Category.Experiment("2025-07-25")]
        [FeatureCapability.Compose]
        [EnumDescription("Message GP Prompting Experiment")]
        [EnumExtendedDescription("Message GP Prompting Experiment")]
        SolvelinMessageGPPromptingExperiment = 100,

        [Category.Rollout("2025-08-18")]
        [FeatureCapability.Inbox]
        [EnumDescription("SolveLin - Enable patient unmatch")]
        [EnumExtendedDescription("Enables users to unmatch patients from an Solvelin conversation")]
        SolvelinWpfConversationUnmatching = 101,

        [Category.Operational]
        [FeatureCapability.Compose]
        [EnumDescription("Internal use only: enables the Valvirel Desktop embedded HCP Compose in parallel with the WPF Solvelin")]
        ValvirelDesktopEmbeddedHcpComposeParallelMode = 102,

        [Category.Operational]
        [FeatureCapability.Compose]
        [EnumDescription("Increase the character limit to 15000 for internal notes created in a conversation used by Secretarial Access")]
        IncreaseInternalNoteCharacterLimit = 103,

        [Category.Rollout("2026-01-01")]
        [LogWarningOnEnabling(SentryAlertRoute.EthembaDesktop)]
        [FeatureCapability.Conversation]
        [AllowForEnvironments(ValvirelEnvironmentType.Local, ValvirelEnvironmentType.Development, ValvirelEnvironmentType.Demo)]
        [EnumDescription("Make WPF Solvelin read-and-reply-only, users should be starting new conversations with Contacts via web")]
        SolvelinDesktopReadAndReplyOnly = 104,

        [Category.Rollout("2026-01-01")]
        [LogWarningOnEnabling(SentryAlertRoute.EthembaDesktop)]
        [FeatureCapability.Conversation]
        [AllowForEnvironments(ValvirelEnvironmentType.Local, ValvirelEnvironmentType.Development, ValvirelEnvironmentType.Demo)]
        [EnumDescription("Make WPF Solvelin read-only, users should be messaging Contacts via web")]
        SolvelinDesktopReadOnly = 105,

        //Record Access
        [Category.Rollout("2025-05-25")]
        [AllowedForUnApprovedUser]
        [DefaultOn]
        [EnumDescription("Record Access - Beta")]
        [FeatureCapability.Inbox]
        RecordAccessBeta = 106,

        [Category.Configuration]
        [FeatureScope.UserOnly]
        [EnumDescription("Record Access No 2FA - for internal use only")]
        [FeatureCapability.Inbox]
        RecordAccessNoPatient2FA = 107,

        [Category.Configuration]
        [EnumDescription("Record View - GP opted in to sharing records")]
        [FeatureCapability.Inbox]
        RecordViewGpOptIn = 108,

        [Category.Configuration]
        [EnumDescription("Record View - prompt GP opt in from web")]
        [FeatureCapability.Inbox]
        RecordViewPromptOptInWeb = 109,

        [Category.Experiment("2025-05-25")]
        [AllowedForUnApprovedUser]

        [EnumDescription("Record View - Solvelin Latest Consultations")]
        [FeatureCapability.Inbox]
        RecordViewLatestConsultations = 110,

        [Category.Rollout("2025-05-25")]
        [EnumDescription("Record View - Florey copy")]
        [FeatureCapability.Inbox]
        RecordViewFloreyCopy = 111,

        [Category.Configuration]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Inbox]
        CaregiverInitiated = 112,

        // Patient List Share Flags
        [Category.Rollout("2025-05-25")]
        [AllowedForUnApprovedUser]
        [DefaultOn]
        [FeatureCapability.Inbox]
        PatientListShare = 113,

        [Category.Configuration]
        [FeatureCapability.Content]
        [AllowedForUnApprovedUser]
        VoiceCall = 114,

        [Category.Rollout("2025-05-25")]
        [DefaultOn]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Inbox]
        [EnumDescription("Expanded Patient List (1000)")]
        ExpandedPatientList = 115,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Inbox]
        [EnumDescription("Web - waiting list validation")]
        [EnumExtendedDescription("Enables the Waiting List Validation floreys")]
        WebWaitingListValidation = 116,

        [Category.Paid]
        [InModule]
        [FeatureCapability.Cohort]
        [EnumDescription("Web - batch messaging in Web")]
        WebBatchMessaging = 117,

        [Category.Operational]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Compose]
        [EnumDescription("Web - can send patient messages via email")]
        WebPatientMessageEmails = 118,

        [Category.Configuration]
        [DefaultOn]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Inbox]
        [EnumDescription("Web - turns on collaborative features like assign and viewing teams and colleagues messages in WebInbox")]
        CollaborativeWebInbox = 119,

        [Category.Rollout("2025-05-25")]
        [FeatureScope.OrgOnly]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Compose]
        [EnumDescription("Web - hide Valvirel preset message templates")]
        [EnumExtendedDescription("If enabled, org will not see Valvirel preset message templates when using the template selector")]
        HidePresetMessageTemplates = 120,

        [Category.Rollout("2025-05-25")]
        [FeatureScope.OrgOnly]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Compose]
        [EnumDescription("Web - Use Html Welcome Email")]
        HtmlWelcomeEmail = 121,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Compose]
        [EnumExtendedDescription("If enabled, users will be auto-approved in non default workspaces when they pass a threshold of messages sent where the mobile number exactly matches that in PDS")]
        [EnumDescription("Web - Auto-Approve Users when matched PDS Mobile number message threshold passed.")]
        AutoApproveUsersWhenMatchedPdsMobileNumberMessageThresholdPassed = 122,

        [Category.Configuration]
        [FeatureCapability.Inbox]
        [EnumExtendedDescription("If enabled, users will be able to see clinic lists for their workspace")]
        [EnumDescription("Web - Show integrated clinic lists")]
        IntegratedClinicLists = 123,

        [Category.Configuration]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Inbox]
        [EnumExtendedDescription("If enabled, when a group is assigned a patient conversation, everyone in that group receives an email notification")]
        [EnumDescription("Web - Enable email notifications to group from assign")]
        WebEmailGroupFromAssign = 124,

        [Category.Rollout("2025-10-28")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Web - Display the Navigator DPA dialog or banner")]
        DisplayNavigatorDPA = 125,

        [Category.Configuration]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine Delivery Site")]
        [EnumExtendedDescription("Enables the manage clinics page")]
        [AlternativeNames("VaccinePatientBackendSearch", "VaccineBooster")]
        VaccineDeliverySite = 126,

        [Category.Operational]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine Practice")]
        [EnumExtendedDescription("Automatically enabled when they are linked to a delivery site")]
        [AlternativeNames("VaccinePatientBackendSearch", "VaccineBooster")]
        VaccinePractice = 127,

        [Category.Configuration]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine Capacity Overbook")]
        [EnumExtendedDescription("Bypasses capacity checks")]
        VaccineCapacityOverbook = 128,

        [Category.Configuration]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine Delivery Site - Last Minute Cancel")]
        [EnumExtendedDescription("Usually patients cannot cancel their appointments on the day, this feature flag allows them to bypass that and can be cancelled at any point before the appointment, even 1 second before it starts")]
        VaccineDeliverySiteLastMinuteCancel = 129,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine Practice - Access Old View")]
        [EnumExtendedDescription("Enables the old view of seeing invites, this isn't supported anymore and shouldn't be enabled")]
        VaccineLegacyPatientList = 130,

        [Category.Experiment("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine Practice - Capacity Checks Use Age")]
        [EnumExtendedDescription("Does more clever capacity calculation but we could not get it work so should not be used")]
        VaccineAgeBasedCapacity = 131,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine Practice - Extended Booster Time Range Filter")]
        [EnumExtendedDescription("Changes which filters clinicians can see")]
        VaccinePracticeExtendedBoosterTimeRangeFilter = 132,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine Practice - Reduced Separation for Booster Doses")]
        [DefaultOn]
        VaccinePracticeReducedBoosterDoseSeparation = 133,

        [Category.Configuration]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine Practice - See All Future Clinics")]
        [DefaultOn]
        VaccinePracticeSeeAllFutureClinics = 134,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine Practice - Strict Separation for Booster Doses")]
        [DefaultOn]
        VaccinePracticeStrictBoosterDoseSeparation = 135,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine Practice - Strict Separation for Primary Doses")]
        [DefaultOn]
        VaccinePracticeStrictPrimaryDoseSeparation = 136,

        [Category.Configuration]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Paediatric Clinics")]
        [EnumExtendedDescription("Allows creating paediatric clinics")]
        VaccinePaediatric = 137,

        [Category.Configuration]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Enforce 12 year old age limit")]
        [EnumExtendedDescription("Blocks patients under 12 from booking into non paediatric clinics")]
        VaccinePracticeEnforceUnder12Limit = 138,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Spring 2022 Booster tab")]
        [DefaultOn]
        VaccinePracticeSpring2022BoosterTab = 139,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Autumn 2022 Booster tab")]
        [DefaultOn]
        VaccinePracticeAutumn2022BoosterTab = 140,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Spring 2023 Booster tab")]
        [DefaultOn]
        VaccinePracticeSpring2023BoosterTab = 141,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Autumn 2023 Booster tab")]
        [DefaultOn]
        VaccinePracticeAutumn2023BoosterTab = 142,

        [Category.Configuration]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Create Sanofi Clinics")]
        [EnumExtendedDescription("Allows creating sanofi clinics")]
        VaccinePracticeSanofi = 143,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Spring 2024 Booster tab")]
        [DefaultOn]
        VaccinePracticeSpring2024BoosterTab = 144,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Autumn 2024 Booster tab")]
        [DefaultOn]
        VaccinePracticeAutumn2024BoosterTab = 145,

        [Category.Rollout("2025-09-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Spring 2025 Booster tab")]
        [DefaultOn]
        VaccinePracticeSpring2025BoosterTab = 146,

        [Category.Rollout("2026-01-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Autumn 2025 Booster tab")]
        [DefaultOn]
        VaccinePracticeAutumn2025BoosterTab = 147,

        [Category.Rollout("2026-03-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Spring 2026 Booster tab")]
        VaccinePracticeSpring2026BoosterTab = 148,

        [Category.Rollout("2026-03-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Vaccine - Autumn 2026 Booster tab")]
        VaccinePracticeAutumn2026BoosterTab = 149,

        [Category.Operational]
        [FeatureCapability.Compose]
        [EnumDescription("valviRel Plus - Sms Plus Limits Warning")]
        ValviRelPlusSmsPlusLimitsWarning = 150,

        [Category.Paid]
        [InModule]
        [FeatureCapability.Content]
        [EnumDescription("Florey - valviRel Plus")]
        FloreyValviRelPlus = 151,

        [Category.Experiment("2025-06-25")]
        [FeatureCapability.Content]
        [EnumDescription("Behavioural Change Alpha Group A")]
        BehaviouralChangeAlphaA = 152,

        [Category.Experiment("2025-06-25")]
        [FeatureCapability.Content]
        [EnumDescription("Behavioural Change Alpha Group B")]
        BehaviouralChangeAlphaB = 153,

        [Category.Experiment("2025-06-25")]
        [FeatureCapability.Content]
        [EnumDescription("Behavioural Change - Shingles vaccine invitation prompt display")]
        BehaviouralChangeShinglesPrompt = 154,

        [Category.Experiment("2025-06-25")]
        [FeatureCapability.Content]
        [EnumDescription("Behavioural Change - Log shingles vaccine invitation opportunities")]
        BehaviouralChangeShinglesControl = 155,

        [Category.Paid]
        [InModule]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Inbox]
        [EnumDescription("Unlimited SMS")]
        UnlimitedSms = 156,

        [Category.Paid]
        [DefaultOn]
        [InModule]
        [FeatureScope.OrgOnly]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Compose]
        [EnumDescription("Unlimited Attachments")]
        UnlimitedAttachments = 157,

        [Category.Paid]
        [DefaultOn]
        [InModule]
        [FeatureScope.OrgOnly]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Compose]
        [EnumDescription("Unlimited Patient Responses")]
        UnlimitedPatientResponses = 158,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Compose]
        [EnumDescription("Disables single send sms and video invites")]
        DisableSingleSendSmsAndVideoInvites = 159,

        [Category.Operational]
        [DefaultOn]
        [FeatureCapability.Inbox]
        [EnumDescription("Desktop RudderStack Analytics")]
        DesktopRudderStackAnalytics = 160,

        [Category.Configuration]
        [InModule]
        [AlternativeNames("FloreyBuilderAlpha")]
        [FeatureCapability.Content]
        [EnumDescription("Florey Builder")]
        FloreyBuilder = 161,

        [Category.Configuration]
        [FeatureCapability.Content]
        [EnumDescription("Create Global Custom Florey")]
        CreateGlobalCustomFloreys = 162,

        [Category.Operational]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Self-book - Appointment Scraping")]
        SelfBookFromCompose = 163,

        [Category.Operational]
        [InModule]
        [FeatureCapability.Appointments]
        [EnumDescription("Self-book - SelfBookSending links from compose")]
        SelfBookFromComposeSendLink = 164,

        [Category.Paid]
        [InModule]
        [FeatureCapability.Appointments]
        [EnumDescription("Batch Self-book - Access for new Self-book Batch")]
        BatchSelfBook = 165,

        [Category.Operational]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Self-book - 12 week scrapes")]
        SelfBook12WeekScrapes = 166,

        [Category.Operational]
        [DefaultOn]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Handle scraping of embargoed slots from S1")]
        ScrapeChangeS1EmbargoedSlots = 167,

        [Category.Operational]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Workspaces]
        [EnumDescription("Audit response of GetOrganisationMetadata request to S1 for support case")]
        AuditS1OrgansationMetadataResponse = 168,

        [Category.Operational]
        [FeatureCapability.Appointments]
        [EnumDescription("Self-book with a specific clinician")]
        SelfBookSpecificClinician = 169,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Self-Book navigate patient to single entry page")]
        SelfBookNavigatePatientToSingleEntryPage = 170,

        [Category.Operational]
        [FeatureCapability.Appointments]
        [EnumDescription("Self-book cross org booking")]
        HasCrossOrgBooking = 171,

        [Category.Rollout("2025-05-25")]
        [FeatureCapability.Appointments]
        [DefaultOn]
        [EnumDescription("Self-book enable specific clinician per booking")]
        SelfBookEnableSpecificClinicianPerBooking = 172,

        [Category.Rollout("2025-08-01")]
        [FeatureCapability.Appointments]
        [EnumDescription("Self-book part of initial specific clinician patient facing pilot group")]
        SelfBookSpecificClinicianInitialPilotGroup = 173,

        [Category.Rollout("2025-06-25")]
        [FeatureCapability.Appointments]
        [DefaultOn]
        [EnumDescription("Self-book (Inc-566) Verify Appointment Booking Post API Success")]
        SelfBookInc566VerifyAppointmentBookingPostApiSuccessV2 = 174,

        [Category.Operational]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Self-Book disable rate-limiting for ALTATEC scraping")]
        SelfBookDisableScrapeRateLimitingAltatec = 175,

        [Category.Rollout("2025-06-25")]
        [FeatureCapability.Appointments]
        [DefaultOn]
        [EnumDescription("Self book configuration in webview, version five")]
        SelfBookConfigurationWebviewV5 = 176,

        [Category.Operational]
        [FeatureScope.UserOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Disable XAML transparency in desktop")]
        DisableTransparencyInDesktop = 177,

        [Category.Operational]
        [FeatureCapability.Appointments]
        [EnumDescription("Altatec api call tracking in desktop")]
        TrackAltatecApiCallsInDesktop = 178,

        [Obsolete("Use SlotSegregationRolloutHelper")]
        [Category.Rollout("2025-10-31")]
        [DefaultOn]
        [FeatureCapability.Appointments]
        [EnumDescription("Read from new slot storage in self-book BE booking flows")]
        ReadFromNewSlotStorage = 179,

        [Obsolete("Use SlotSegregationRolloutHelper")]
        [Category.Rollout("2025-10-31")]
        [DefaultOn]
        [FeatureCapability.Appointments]
        [EnumDescription("Read from new slot storage in self-book user invite flow")]
        SelfBookInvitesReadFromNewSlotStorage = 180,

        [Obsolete("Use SlotSegregationRolloutHelper")]
        [Category.Rollout("2025-10-31")]
        [DefaultOn]
        [FeatureCapability.Appointments]
        [EnumDescription("Read from new slot storage in self-book patient reservation flow")]
        SelfBookReservationsReadFromNewSlotStorage = 181,

        [Obsolete("Use SlotSegregationRolloutHelper")]
        [Category.Rollout("2025-10-31")]
        [DefaultOn]
        [FeatureCapability.Appointments]
        [EnumDescription("Write to new slot storage")]
        WriteToNewSlotStorage = 182,

        [Category.Rollout("2025-10-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Appointment Reminder Decline reason flow")]
        AppointmentRemindersDeclineReason = 183,

        // patient portal
        [Category.Rollout("2025-05-25")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Patient]
        [EnumDescription("Enable NHS login flow for patient portal")]
        NhsLoginForPatientPortal = 184,

        // wayfinder
        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.ContentPod]
        [EnumDescription("Enable wayfinder features")]
        Wayfinder = 185,

        // workspaces
        [Category.Operational]
        [FeatureScope.OrgOnly]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Workspaces]
        [EnumDescription("Allows multiple workspaces per EMR")]
        AllowMultipleWorkspacesPerEMR = 186,

        [Category.Operational]
        [FeatureScope.OrgOnly]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Workspaces]
        [EnumDescription("Allows default workspace users to create a Flexible Workspace.")]
        FlexibleWorkspace = 187,

        [Category.Operational]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Workspaces]
        [EnumDescription("Enable modals that dissuade users from using My Workspace.")]
        DissuadeFromUsingMyWorkspace = 188,

        [Category.Operational]
        [FeatureScope.OrgOnly]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Workspaces]
        [EnumDescription("Restrict archived users to re-join organisation")]
        RestrictAutoJoinArchivedUsers = 189,

        [Category.Rollout("2025-08-25")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Workspaces]
        [EnumDescription("Prevent users from being asked to link their workspace to an NHS Organisation.")]
        PreventWorkspaceMappingFlow = 190,

        [Category.Rollout("2025-12-31")]
        [FeatureCapability.Workspaces]
        [EnumDescription("Enables Bulk Invite for Workspace Admins")]
        EnableBulkInviteForWorkspaceAdmins = 191,

        // unified inbox
        [Category.Rollout("2025-06-25")]
        [AllowedForUnApprovedUser]
        [DefaultOn]
        [FeatureCapability.Inbox]
        [EnumDescription("Enables the Valvirel Web embedded Unified Inbox, replacing the Valvirel Web Inbox")]
        ValvirelWebEmbeddedUnifiedInbox = 192,

        [Category.Configuration]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Inbox]
        [EnumDescription("Release the Care Providers part of the Unified Inbox")]
        UnifiedInboxSolvelinSandboxBuild = 193,

        [Category.Operational]
        [FeatureCapability.Inbox]
        [EnumDescription("Enables fallback for webview2 inbox")]
        Webview2FallbackForInbox = 194,

        [Category.Operational]
        [LogWarningOnEnabling(SentryAlertRoute.EthembaDesktop)]
        [FeatureCapability.Content]
        [EnumDescription("Debug inconsistent unread counts between inbox and toolbar by turning off new endpoint for unreads")]
        UnifiedInboxDebugUnreadCountBySwitchingToInitialUnreads = 195,

        [Category.Operational]
        [DefaultOn]
        [FeatureCapability.Content]
        [EnumDescription("Logs unread count mismatch between inbox and toolbar")]
        UnifiedInboxLogUnreadCountMismatch = 196,

        [Category.Operational]
        [FeatureCapability.Inbox]
        [EnumDescription("Enabling debug mode for investigating the Unified Inbox")]
        UnifiedInboxDebugMode = 197,

        [Category.Rollout("2025-05-25")]
        [DefaultOn]
        [FeatureCapability.Inbox]
        [EnumDescription("Add total and unread conversation count tooltips to more inboxes and folders")]
        UnifiedInboxTotalConversationCountTooltip = 198,

        [Category.Rollout("2025-06-25")]
        [DefaultOn]
        [FeatureCapability.Inbox]
        [EnumDescription("Override unread count of the toolbar with the unread count of the inbox when inbox is open")]
        ToolbarUnreadCountOverrideWithInbox = 199,

        [Category.Rollout("2025-06-23")]
        [FeatureCapability.Inbox]
        [EnumDescription("Frequently Assigned feature for unified inbox")]
        UnifiedInboxFrequentlyAssigned = 200,

        [Category.Rollout("2025-06-23")]
        [FeatureCapability.Inbox]
        [EnumDescription("Frequently used templates feature for unified inbox")]
        UnifiedInboxFrequentlyUsedTemplates = 201,

        [Category.Rollout("2025-09-25")]
        [FeatureCapability.Inbox]
        [FeatureScope.OrgOnly]
        [EnumDescription("Allow desktop workspaces to create conversations starting with a note")]
        PatientThreads = 202,

        [Category.Rollout("2025-09-25")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Inbox]
        [EnumDescription("Enable conversations to be redirected via mapped addresses to workspaces")]
        SharedEmailAddressMapping = 203,

        [Category.Rollout("2025-05-25")]
        [DefaultOn]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Reporting]
        [EnumDescription("Enable visibility of the Fragments dashboard")]
        FragmentsDashboard = 204,

        [Category.Rollout("2026-06-01")]
        [AllowedForUnApprovedUser]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Inbox]
        [EnumDescription("When enabled, toolbar always uses the inbox unread count")]
        ToolbarUsesInboxUnreadCount = 205,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Content]
        [EnumDescription("Allows perioperative care pilot feature for org")]
        PerioperativeCarePilot = 206,

        [Category.Configuration]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Compose]
        [EnumDescription("Enables the allow reply reminder")]
        ComposeAllowReplyReminder = 207,

        [Category.Experiment("2025-06-25")]
        [FeatureCapability.Content]
        [EnumDescription("Community Pharmacy Experiment 1")]
        CommunityPharmacyExperiment1 = 208,

        [Category.Experiment("2025-06-25")]
        [FeatureCapability.Inbox]
        [EnumDescription("Community Pharmacy Experiment 2 - Solvelin window")]
        CommunityPharmacyExperiment2 = 209,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Appointment Reminders have implicit consent and hence do not need to check consent when fetching demographics")]
        AppointmentRemindersHasImplicitConsent = 210,

        [Category.Configuration]
        [FeatureCapability.Appointments]
        [EnumDescription("Appointment Reminders use telephone and video copy in reminder text")]
        AppointmentRemindersUseTelephoneAndVideoCopy = 211,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Appointment Reminders show location face to face reminder in single site workspace")]
        AppointmentRemindersShowLocationInSingleSiteWorkspace = 212,

        [Category.Experiment("2025-07-25")]
        [FeatureCapability.Appointments]
        [EnumDescription("Appointment Reminders use clinic codes to create new reminder")]
        AppointmentRemindersUseClinicCodes = 213,

        [Category.Rollout("2025-07-25")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Appointment Reminders Enable Clinician Compare on Scraping")]
        AppointmentRemindersEnableClinicianCompareOnScraping = 214,

        [Category.Rollout("2025-09-01")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Self book shows clinician time precision option")]
        [DefaultOn]
        SelfBookShowTimePrecisionOption = 215,

        [Category.Rollout("2025-11-01")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Self book shows workspace configured time windows")]
        SelfBookShowWorkspaceConfiguredTimeWindows = 216,

        [Category.Operational]
        [FeatureCapability.Appointments]
        [EnumDescription("Enhanced desktop scrape logging")]
        EnhancedDesktopScrapeLogging = 217,

        [Category.Configuration]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Allow appointment reminders template message to be 4 fragments")]
        AllowAppointmentRemindersMessageTo4Fragments = 218,

        [Category.Rollout("2025-01-04")]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Appointments]
        [EnumDescription("Self book appointment availability start date configuration")]
        SelfBookAppointmentAvailabilityStartDate = 219,

        [Category.Configuration]
        [FeatureCapability.Inbox]
        [EnumDescription("Enable Outcome Recording")]
        OutcomeRecording = 220,

        // navigation begins
        [Category.Rollout("2025-09-25")]
        [AllowedForUnApprovedUser]
        [DefaultOn]
        [MinimumRequiredClientVersion(MinimumRequiredClientVersion.DisableMode.DisableFeature, "5.31.831.0", null)]
        [FeatureCapability.Navigation]
        [EnumDescription("Displays the redesigned toolbar")]
        NavigationDesktopRedesign = 221,

        [Category.Rollout("2025-06-25")]
        [FeatureCapability.Navigation]
        [EnumDescription("Navigation Directory Rollout - used to display Directory button in Primary navigation")]
        NavigationWebDirectoryRollout = 222,

        [Category.Rollout("2025-08-15")]
        [FeatureCapability.Navigation]
        [EnumDescription("Unified Directory Desktop Rollout")]
        UnifiedDirectoryDesktopRollout = 223,

        [Category.Rollout("2026-04-30")]
        [FeatureCapability.Navigation]
        [EnumDescription("Enables Navigation 2.0 cross product")]
        NavigationV2Rollout = 224,

        [Category.Rollout("2025-07-25")]
        [FeatureCapability.Reporting]
        [AlternativeNames("EmbeddedReportingNewNavigation")]
        [EnumDescription("Embedded PowerBI reporting")]
        EmbeddedPowerBiPOC = 225,

        [Category.Paid]
        [FeatureCapability.Appointments]
        [EnumDescription("Bulk Appointment Import Module Enabled")]
        BulkAppointmentImportModuleEnabled = 226,

        [Category.Operational]
        [FeatureCapability.Conversation]
        [DefaultOn]
        [EnumDescription("Store messages in Conversation Message Service")]
        StoreMessagesInConversationMessageService = 227,

        [Category.Rollout("2025-11-30")]
        [FeatureCapability.Conversation]
        [DefaultOn]
        [EnumDescription("Send Messages with Attachments via Conversation Message Service")]
        SendAttachmentMessagesViaConversationMessageService = 228,

        [Category.Rollout("2025-11-30")]
        [FeatureCapability.Conversation]
        [DefaultOn]
        [EnumDescription("Send Batch Messages with Attachments via Conversation Message Service")]
        SendBatchMessagesWithAttachmentMessagesViaConversationMessageService = 229,

        [Category.Rollout("2025-10-01")]
        [FeatureCapability.Conversation]
        [DefaultOn]
        [EnumDescription("Read file metadata and download file from Content.File")]
        ContentFileEnableReads = 230,

        [Category.Rollout("2025-10-01")]
        [FeatureCapability.Conversation]
        [DefaultOn]
        [EnumDescription("Write file metadata to both services but only upload to blob storage")]
        ContentFileEnableFileMetadataWrites = 231,

        [Category.Rollout("2025-10-01")]
        [FeatureCapability.Conversation]
        [DefaultOn]
        [EnumDescription("Write file metadata to both services but only upload to Content.File")]
        ContentFileEnableFileWrites = 232,

        [Category.Rollout("2025-10-01")]
        [FeatureCapability.Conversation]
        [DefaultOn]
        [EnumDescription("Write file metadata and upload only to Content.File")]
        ContentFileEnableSingleFileWrites = 233,

        [Category.Operational]
        [FeatureCapability.Conversation]
        [AllowForEnvironments(ValvirelEnvironmentType.Local, ValvirelEnvironmentType.Development)]
        [EnumDescription("Display on badge in inbox showing whether a message was sent via Conversation Message Service or Legacy architectures")]
        ShowInboxComsVsLegacyMessageBadge = 234,

        [Category.Operational]
        [FeatureCapability.Conversation]
        [AllowForEnvironments(ValvirelEnvironmentType.Local, ValvirelEnvironmentType.Development)]
        [EnumDescription("Display on badge in batch messaging showing whether a message was sent via Conversation Message Service or Legacy architectures")]
        ShowBatchMessagingComsVsLegacyMessageBadge = 235,

        [Category.Rollout("2025-09-25")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Inbox]
        [EnumDescription("Display Unified Inbox in Switch")]
        DisplayUnifiedInboxInSwitch = 236,

        [Category.Rollout("2025-09-25")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Inbox]
        [EnumDescription("Display Message GP in Switch")]
        DisplayMessageGpInSwitch = 237,

        // mobile
        [Category.Configuration]
        [AllowedForUnApprovedUser]
        [DefaultOn]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Mobile]
        [EnumDescription("Display Register interest in Valvirel Scribe banner in Switch")]
        DisplayRegisterInterestInScribeSwitch = 238,

        [Category.Configuration]
        [AllowedForUnApprovedUser]
        [DefaultOn]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables GP Directory in Mobile")]
        GPDirectoryMobile = 239,

        [Category.Configuration]
        [AllowedForUnApprovedUser]
        [DefaultOn]
        [FeatureScope.OrgOnly]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables Remote Web Auth in Mobile")]
        RemoteWebAuthMobile = 240,

        [Category.Rollout("2026-03-31")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables the new API endpoints for Config in the Mobile App")]
        EnableNewSwitchApiForConfig = 241,

        [Category.Rollout("2026-03-31")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables the new API endpoints for Exclusion Lists in the Mobile App")]
        EnableNewSwitchApiForExclusionLists = 242,

        [Category.Rollout("2026-03-31")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables the new API endpoints for Numbers in the Mobile App")]
        EnableNewSwitchApiForNumbers = 243,

        [Category.Rollout("2026-03-31")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables the new API endpoints for GpServices in the Mobile App")]
        EnableNewSwitchApiForGpServices = 244,

        [Category.Rollout("2026-03-31")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables the new API endpoints for Hospitals in the Mobile App")]
        EnableNewSwitchApiForHospitals = 245,

        [Category.Rollout("2026-03-31")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables the new API endpoints for Invites in the Mobile App")]
        EnableNewSwitchApiForInvites = 246,

        [Category.Rollout("2026-03-31")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables the new API endpoints for Organisations in the Mobile App")]
        EnableNewSwitchApiForOrganisations = 247,

        [Category.Rollout("2026-03-31")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables the new API endpoints for Emails in the Mobile App")]
        EnableNewSwitchApiForEmails = 248,

        [Category.Rollout("2026-03-31")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables the new API endpoints for Users in the Mobile App")]
        EnableNewSwitchApiForUsers = 249,

        [Category.Rollout("2026-03-31")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables Manage Directory Invites Access in the Mobile App")]
        ManageDirectoryInvitesAccess = 250,

        [Category.Rollout("2026-03-31")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Mobile]
        [EnumDescription("Enables inbox notifications in the Mobile App")]
        EnableMobileInboxPushNotifications = 251,

        [Category.Operational]
        [ExternallySharedFeature]
        [FeatureScope.OrgOnly]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Workspaces]
        [EnumDescription("Enables Scribe Free Trial tier")]
        [InModule]
        ScribeFreeTrial = 252,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [ExternallySharedFeature]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Workspaces]
        [EnumDescription("Enables Scribe Lite tier")]
        [InModule]
        ScribeLite = 253,

        [Category.Paid]
        [FeatureScope.OrgOnly]
        [ExternallySharedFeature]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Workspaces]
        [EnumDescription("Enables Scribe Premium tier")]
        [InModule]
        ScribePremium = 254,

        [Category.Rollout("2025-09-25")]
        [FeatureCapability.Navigation]
        [EnumDescription("Enable Valvirel Scribe on Desktop (stable version for user conference)")]
        ValvirelScribeDesktop = 255,

        [Category.Rollout("2025-09-15")]
        [FeatureCapability.Navigation]
        [EnumDescription("Enable Capturing System Audio on Scribe on Desktop")]
        ValvirelScribeSystemAudio = 256,

        [Category.Rollout("2025-09-25")]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Navigation]
        [EnumDescription("Displays the Ambient Scribe feature on Web")]
        AmbientScribeWeb = 257,

        [Category.Rollout("2025-09-25")]
        [FeatureCapability.Navigation]
        [EnumDescription("Enables Scribe mobile handoff - display QR code when no microphone detected")]
        AmbientScribeMobileHandoff = 258,

        [Category.Operational]
        [AllowedForUnApprovedUser]
        [FeatureCapability.Navigation]
        [EnumDescription("Disables the Ambient Scribe feature on Mobile")]
        AmbientScribeMobileDisable = 259,

        [Category.Configuration]
        [FeatureCapability.Navigation]
        [EnumDescription("DEMO ONLY - Enables local version of Tandem embedded in Valvirel Web")]
        TandemLocalDevelopmentSupport = 260,

        [Category.Configuration]
        [FeatureCapability.Workspaces]
        [EnumDescription("Enables user referrals for Scribe")]
        ScribeEnableReferrals = 261,

        [Category.Rollout("2025-09-25")]
        [DefaultOn]
        [FeatureCapability.Navigation]
        [EnumDescription("Enable saving consultation types with Valvirel Scribe on Desktop")]
        EnableConsultationTypeDescriptionForScribe = 262,

        [Category.Rollout("2025-08-15")]
        [DefaultOn]
        [FeatureCapability.Navigation]
        [EnumDescription("For development purposes only - enables the Dictation feature in Valvirel Desktop")]
        EnableDictation = 263,

        [Category.Configuration]
        [FeatureCapability.Navigation]
        [EnumDescription("Enables message to GP templates for Scribe")]
        [ExternallySharedFeature]
        ValvirelScribeEnableMessageToGp = 264,

        [Category.Configuration]
        [FeatureCapability.Navigation]
        [EnumDescription("Enables sending Scribe notes to other colleagues")]
        [ExternallySharedFeature]
        ValvirelScribeEnableSecretarialAccess = 265,

        [Category.Rollout("2026-07-01")]
        [AllowedForUnApprovedUser]
        [ExternallySharedFeature]
        [FeatureCapability.Cwc]
        [EnumDescription("Allow users to create and manage conversations containing multiple participants")]
        MultiParticipantConversations = 266,

        [Category.Rollout("2026-04-01")]
        [FeatureCapability.Cwc]
        [EnumDescription("Creates patient triage requests in CoMS")]
        PatientTriageRequestComsMigration = 267,

        [Category.Configuration]
        [FeatureCapability.Integrations]
        UsePublicHealthLinkApi = 268,

        [Category.Configuration]
        [FeatureCapability.Integrations]
        UseDevMedicusOrganisations = 269,

        [Category.Configuration]
        [FeatureCapability.Integrations]
        IncludeSystmOneGetOrganisationResponseInAudit = 270,

        [Category.Configuration]
        [FeatureCapability.Integrations]
        [EnumDescription("Region settings shown for ALTATEC Web")]
        ALTATEC_WEB_REGIONS = 271,

        [Category.Configuration]
        [FeatureCapability.Appointments]
        [EnumDescription("Appointments")]
        Appointments = 272,

        [Category.Configuration]
        [FeatureCapability.Conversation]
        AttachFirstClinicianMessage = 273,

        [Category.Configuration]
        [FeatureCapability.Conversation]
        AttachFirstEnabled = 274,

        [Category.Configuration]
        [FeatureCapability.Conversation]
        ClinicianInitiateV1Enabled = 275,

        [Category.Configuration]
        [FeatureCapability.Conversation]
        GenerateLinkToReplyFromWebEmail = 276,

        [Category.Configuration]
        [FeatureCapability.Conversation]
        IsGpEnabledForRecordView = 277,

        [Category.Configuration]
        [FeatureCapability.Conversation]
        LocalExternalDirectory = 278,

        [Category.Configuration]
        [FeatureCapability.Conversation]
        MessagingDomainAmberList = 279,

        [Category.Configuration]
        [FeatureCapability.Conversation]
        ShowActivityForContactCards = 280,

        [Category.Configuration]
        [FeatureCapability.Conversation]
        SolvelinUnmatch = 281,

        [Category.Configuration]
        [FeatureCapability.Conversation]
        SolvelinUnmatchKillSwitch = 282,

        [Category.Configuration]
        [EnumDescription("Behaviour change springboard")]
        BehaviourChangeSpringBoard = 283,

        [Category.Configuration]
        [EnumDescription("Control user group")]
        ControlUserGroup = 284,

        [Category.Configuration]
        [FeatureCapability.Inbox]
        [EnumDescription("Unified inbox window: closing it hides it, it keeps running")]
        UnifiedInbox = 285,

        [Category.Configuration]
        [FeatureCapability.Inbox]
        [EnumDescription("Unified inbox opened hidden at start")]
        UnifiedInboxMultipleInstances = 286,

        [Category.Operational]
        [EnumDescription("Log memory around the periodic large object heap compaction")]
        LohLoggingInDesktopApp = 287,

        [Category.Configuration]
        [EnumDescription("Show the free limits exceeded message when composing")]
        ShowMessageDestructionWarning = 288,

        [Category.Configuration]
        [EnumDescription("Florey questions previewed on the web from the template browser")]
        FloreyQuestionWebFilteringEnabled = 289,

        [Category.Configuration]
        [EnumDescription("Solvelin section in the compose contact selector")]
        SolvelinRightRailV1 = 290,

        [Category.Configuration]
        [EnumDescription("Patient response to an SMS")]
        PatientResponse = 291,

        [Category.Configuration]
        [EnumDescription("Document attachments on patient messages")]
        AllowDocumentAttachments = 292,

        [Category.Configuration]
        [EnumDescription("SMS limits on attachments and patient responses")]
        SmsLimitsOnAttachmentsAndPatientResponse = 293,
    }
}
