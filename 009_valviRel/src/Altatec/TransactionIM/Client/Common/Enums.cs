/*
 * Shared codes for the TransactionIM client: result codes with readable Description text, module
 * keys, subscription items, message kinds, and identifier and entity types. Every
 * TransactionIMEvent member has an explicit value, so reordering its members never changes a code.
 * The other enums take implicit values from 0 in declaration order, so inserting a member in the
 * middle renumbers every member after it.
 */
using System;
using System.ComponentModel;

namespace Altatec.TransactionIM.Client.Common
{
    /// <summary>
    /// TransactionIM event
    /// </summary>
    public enum TransactionIMEvent : int
    {
        // --- NEGATIVE VALUES - HIGHER VALUES SIDE - unlikely that this would increase with new functionality..

		[Description("Missing subscription item")]
		MissingSubscriptionItem = -44,
		/// <summary>
		/// Error codes run without gaps from -1 down to -44, so the next one added on this side
		/// would take -45.
		/// </summary>
		[Description("Cannot open the attachment for deletion")]
		CannotOpenAttachmentForDeletion = -43,
		[Description("Invalid entity guid")]
		InvalidEntityGuid = -42,
        [Description("Patient not selected")]
        PatientNotSelected = -41,
        [Description("User is not allowed to delete the Entity")]
        UserNotAllowedToDelete = -40,
        [Description("Saving mode is currently disabled")]
        SavingModeIsCurrentlyDisabled = -39,
        [Description("Entity in consultation edit mode and cannot be deleted")]
        EntityInConsultationEditMode = -38,
        [Description("Attachment is part of an assessment and cannot be deleted")]
        AttachmentPartOfAssessment = -37,
		[Description("Entity not found in patient records")]
		EntityNotFound = -36,
		[Description("Maximum connections reached")]
		MaximumConnectionsReached = -35,
		/// <summary>
		/// This code (-34) and MultipleInstancesOfAltatecWeb (-2) both concern multiple instances:
		/// -34 reports that the server did not start because of them, and -2 reports the condition
		/// itself.
		/// </summary>
		[Description("TransactionIM not started - multiple instance of ALTATECWeb exists")]
		TransactionIMServerNotStarted = -34,
		[Description("Unable to write to client stream")]
		UnableToWriteToClientStream = -33,
		[Description("Unspecified response")]
		UnspecifiedResponse = -32,
		/// <summary>
		/// "Unspecified" (-31) and "Invalid" (-5) application identifier are separate codes, so a
		/// caller can tell a missing identifier from a wrong one by value.
		/// </summary>
		[Description("Unspecified application identifier")]
		UnspecifiedApplicationIdentifier = -31,
		/// <summary>
		/// The encrypted variants, -30 here and InvalidEncryptedRequest at -22, are distinct from
		/// InvalidSymmetricKey (-4) and InvalidRequest (-3), so each case has its own value.
		/// </summary>
		[Description("Invalid encrypted symmetric key")]
		InvalidEncryptedSymmetricKey = -30,
		[Description("Module not accessible to organisation")]
		ModuleNotAccessibleToOrg = -29,
		[Description("Module not accessible to user")]
		ModuleNotAccessibleToUser = -28,
		[Description("Cannot swap patient info needed")]
		CannotSwapPatientInfoNeeded = -27,
		[Description("Module already selected")]
		ModuleAlreadySelected = -26,
		[Description("Unauthorised module")]
		UnauthorisedModule = -25,
		[Description("Patient already selected")]
		PatientAlreadySelected = -24,
		/// <summary>
		/// Three separate "invalid type" codes exist: process request type (-23), message request
		/// type (-21) and plain request type (-10).
		/// </summary>
		[Description("Invalid process request type")]
		InvalidProcessRequestType = -23,
		[Description("Invalid encrypted request")]
		InvalidEncryptedRequest = -22,
		[Description("Invalid message request type")]
		InvalidMessageRequestType = -21,
		/// <summary>
		/// Code -20 concerns the identifier's value, while -19 below concerns its kind, the choice
		/// made with PatientIdentificationType.
		/// </summary>
		[Description("Invalid patient identifier")]
		InvalidPatientIdentifier = -20,
		[Description("Invalid patient identifier type")]
		InvalidPatientIdentifierType = -19,
		[Description("Patient not identified")]
		PatientNotIdentified = -18,
		[Description("Invalid module")]
		InvalidModule = -17,
		[Description("Open dialogs or unsaved data exists")]
		OpenDialogsOrUnsavedDataExists = -16,
		[Description("Session locked")]
		SessionLocked = -15,
		[Description("Callback irresponsive")]
		CallbackIrresponsive = -14,
		[Description("Invalid public key detected")]
		InvalidPublicKeyDetected = -13,
		[Description("Invalid subscriber identifier")]
		InvalidSubscriberIdentifier = -12,
		[Description("Invalid callback")]
		InvalidCallback = -11,
		[Description("Invalid request type")]
		InvalidRequestType = -10,
		/// <summary>
		/// Although this code reads as informational, it is negative, so a test of code &lt; 0
		/// counts it together with the errors rather than as Success.
		/// </summary>
		[Description("Subscription reassigned to new callback")]
		SubscriptionReassignedToNewCallback = -9,
		[Description("Duplicate subscription request")]
		DuplicateSubscriptionRequest = -8,
		[Description("Callback in use")]
		CallbackInUse = -7,
		[Description("Invalid user details")]
		InvalidUserDetails = -6,
		[Description("Invalid application identifier")]
		InvalidApplicationIdentifier = -5,
		[Description("Invalid symmetric key")]
		InvalidSymmetricKey = -4,
		[Description("Invalid request")]
		InvalidRequest = -3,
		[Description("Multiple instance of ALTATECWeb exists")]
		MultipleInstancesOfAltatecWeb = -2,
		[Description("Unexpected error occured")]
		UnexpectedError = -1,

		// --- NEUTRAL - DO NOT CHANGE

		[Description("Success")]
		Success = 0,

        // --- POSITIVE VALUES - LOWER VALUES SIDE - more likely that this would increase with new functionality..

        [Description("Patient is confidential. Manual intervention required in Altatec Web")]
        PatientIsConfidential = 1,

    }

    /// <summary>
    /// Each Description holds the module's key string in snake or camel case, which differs from
    /// the member name, so mapping between keys and members has to read the attribute rather than
    /// use ToString. Values are implicit, from 0 for CareRecordSummary to 29 for RecallSchedules.
    /// </summary>
    public enum AuthorisedModule
    {
        [Description("carerecord_summary")]
        CareRecordSummary,
        [Description("carerecord_consultation")]
        CareRecordConsultation,
        [Description("carerecord_medication")]
        CareRecordMedication,
        [Description("carerecord_problem")]
        CareRecordProblem,
        [Description("carerecord_investigation")]
        CareRecordInvestigation,
        [Description("carerecord_codehistory")]
        CareRecordCodeHistory,
        [Description("carerecord_diary")]
        CareRecordDiary,
        [Description("carerecord_attachment")]
        CareRecordAttachment,
        [Description("carerecord_referral")]
        CareRecordReferral,
        [Description("registration")]
        Registration,
        [Description("workload_workflowmanager")]
        WorkloadWorkflowManager,
        [Description("appointment_book")]
        AppointmentBook,
        [Description("appointment_week_templates")]
        AppointmentWeekTemplates,
        [Description("appointment_planner")]
        AppointmentPlanner,
        [Description("appointment_closures")]
        AppointmentClosures,
        [Description("appointment_searches")]
        AppointmentSearches,
        [Description("search_manager")]
        SearchManager,
        [Description("enquiry_manager")]
        EnquiryManger,
        /// <summary>
        /// The key fp34d shares nothing with the member name, so search for the member by its key
        /// when tracing where it is used.
        /// </summary>
        [Description("fp34d")]
        VaccineReportModule,
        [Description("configOrgManager")]
        ConfigOrgManager,
        [Description("templateManager")]
        TemplateManager,
        [Description("formularyManager")]
        FormularyManager,
        [Description("configLocalCodeMapping")]
        ConfigLocalCodeMapping,
        [Description("auditModule")]
        AuditModule,
        [Description("scanning")]
        Scanning,
        [Description("carers")]
        Carers,
        [Description("patientArchive")]
        PatientArchive,
        [Description("emasManager")]
        EmasManager,
        [Description("nonPatientDataTransfer")]
        NonPatientDataTransfer,
        [Description("recallSchedules")]
        RecallSchedules
    };

    /// <summary>
    /// Values run from 0 to 5. SwapPatient, SwapModule and Delete also appear in MessageType at the
    /// same values 3 to 5, but the two are distinct types.
    /// </summary>
    [Serializable]
    public enum SubscriptionItem
    {	
        NotifyOnPatientChanged,
        NotifyOnModuleChanged,
        NotifyOnSessionStatusChanged,
        SwapPatient,
        SwapModule,
        Delete
    }

    /// <summary>
    /// GetPublicKey is 0, so a default-initialised MessageType reads as GetPublicKey; Error is
    /// last, at 6.
    /// </summary>
    [Serializable]
    public enum MessageType
    {
        GetPublicKey,
        Subscribe,
        Unsubscribe,
        SwapPatient,
        SwapModule,
        Delete,
        Error
    }

    /// <summary>
    /// InternalGuid is 0, so it is the value when no type is set; NhsNumber is 1.
    /// </summary>
    [Serializable]
    public enum PatientIdentificationType
    {
        InternalGuid,
        NhsNumber
    }

    /// <summary>
    /// Attachment is the only member, so it is also the default value, 0.
    /// </summary>
    [Serializable]
    public enum EntityType
    {
        Attachment
    }
}
