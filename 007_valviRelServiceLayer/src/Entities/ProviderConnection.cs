/*
 * Read-only results reported by a provider connection. ProviderConnectionChange describes a
 * connection's state, the features it supports and the user's record role. The two current-patient
 * results pair a supported flag with either an identity or a wrapped demographics result.
 * ProviderStateResult wraps an optional item together with whether the provider is connected.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Domain;

#pragma warning disable 809

namespace valviRel.ServiceLayer.Entities
{
    public class ProviderConnectionChange
    {
        public ProviderConnectionChange(
            bool isConnected,
            PrincipalSystemType principalSystemType,
            PrincipalSystemFeatureSupportType attachFromRecordFeatureState,
            bool canSaveAttachmentToRecord,
            string userMedicalRecordRole,
            SearchType supportedPatientSearchType
            )
        {
            this.IsConnected = isConnected;
            this.PrincipalSystemType = principalSystemType;
            this.AttachFromRecordFeatureState = attachFromRecordFeatureState;
            this.CanSaveAttachmentToRecord = canSaveAttachmentToRecord;
            this.UserMedicalRecordRole = userMedicalRecordRole;
            this.SupportedPatientSearchType = supportedPatientSearchType;
        }

        public bool IsConnected { get; }
        public PrincipalSystemType PrincipalSystemType { get; }
        public PrincipalSystemFeatureSupportType AttachFromRecordFeatureState { get; }
        public bool CanSaveAttachmentToRecord { get; }
        public string UserMedicalRecordRole { get; }
        public SearchType SupportedPatientSearchType { get; }
    }

    public class ProviderCurrentPatientIdentityResult
    {
        public ProviderCurrentPatientIdentityResult(
            bool isCurrentPatientSupported,
            PatientIdentity patientIdentity)
        {
            this.IsCurrentPatientSupported = isCurrentPatientSupported;
            this.PatientIdentity = patientIdentity;
        }

        /// <summary>
        /// When this is false, PatientIdentity still holds whatever the caller passed; nothing here
        /// forces it to null.
        /// </summary>
        public bool IsCurrentPatientSupported { get; }
        public PatientIdentity PatientIdentity { get; }
    }

    public class ProviderCurrentPatientResult
    {
        public ProviderCurrentPatientResult(
            bool isCurrentPatientSupported,
            WrappedResult<IPatientDemographics> patientResult)
        {
            this.IsCurrentPatientSupported = isCurrentPatientSupported;
            this.PatientResult = patientResult;
        }

        /// <summary>
        /// Same pattern as the identity result, but the patient comes wrapped in a WrappedResult
        /// rather than bare.
        /// </summary>
        public bool IsCurrentPatientSupported { get; }
        public WrappedResult<IPatientDemographics> PatientResult { get; }
    }

    /// <summary>
    /// Built only through its two factories. NotConnected always leaves Item null, while
    /// ConnectedWithItem stores the item as given, even a null one. The class constraint on T is
    /// what allows null here.
    /// </summary>
    public class ProviderStateResult<T>
        where T : class
    {
        public static ProviderStateResult<T> ConnectedWithItem(T item) =>
            new ProviderStateResult<T>(true, item);

        /// <summary>
        /// Returns a new instance on each call rather than a shared one.
        /// </summary>
        public static ProviderStateResult<T> NotConnected() => new ProviderStateResult<T>(false, null);

        private ProviderStateResult(bool isConnected, T item)
        {
            IsConnected = isConnected;
            Item = item;
        }

        public bool IsConnected { get; }
        public T Item { get; }
    }
}
