namespace valviRel.Domain
{
    /// <summary>
    /// Connection and error states shown to the user, grouped by clinical system.
    /// </summary>
    public enum MessageType
    {
        None, 
        Connected, 
        Connecting, 
        ALTATECIsLoading, 
        LoadingUser, 
        LoadingOrganisation, 
        LoadingCurrentPatient, 
        NoPatientSelected, 
        ChangeSettings, 
        EnterCDB, 
        OpenAltatecWeb,
        ALTATECIsLocked, 
        NotLoggedInToAltatec, 
        PleaseRestartAltatecWeb, 
        PreviousInstanceALTATEC, 
        ALTATECNotResponding, 
        ALTATECReinstall, 
        RestartChainContactSupport, 
        UnknownError, 
        TechnicalError, 
        EMISAPIError, 
        InvalidMedicalRecord, 
        CouldNotConnectToALTATEC, 
        AccessDeniedToAPI, 
        MedicalRecordIsRestricted, 
        PatientNotFound, 
        IncorrectDateFormat, 
        RegisterFailedCheckEMAS, 
        ConnectionDetailsMissing, 
        CannotConnectToAltatecRunningAdmin, 
        /// <summary>
        /// Medical record and attachment requests each have their own missing-NHS-number message.
        /// </summary>
        GetMedicalRecordMissingNHSNumber, 
        GetAttachmentsMissingNHSNumber,
        GPSoCMissingCertificate, 
        UserAccessDeniedToAPI, 
        SystmOneNotOpen, 
        SystmOneCannotConnectToCurrentInstance, 
        SystmOneOtherUserHasOpen, 
        SystmOneWaitingLogin, 
        CouldNotConnectToSystmOne, 
        SystmOneMissingApiKey, 
        SystmOneUnknownApiKey, 
        SystmOneAPIError, 
        SystmOneAPITimedOut, 
        SystmOneAPIBlockedByUser, 
        SystmOneAPIApprovalDismissedByUser, 
        SystmOneMissingPatientIdentity, 
        SystmOneGetAttachmentFailedToGetTempPath, 
        VisionError,
        VisionMissingApiKey,
        VisionLoginError,
        NoSupportedAPIsAvailable,
    }
}
