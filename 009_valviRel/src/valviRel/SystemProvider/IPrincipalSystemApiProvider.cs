using valviRel.Domain;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace valviRel.SystemProvider
{
    /// <summary>
    /// Picks and registers the clinical system API and sends calls to it.
    /// </summary>
    public interface IPrincipalSystemApiProvider
    {
        PrincipalSystemType DetectPrincipalSystemType();

        PrincipalSystemInfo DetectPrincipalSystemInfoForAnalytics();

        DateTime? GetPrincipalSystemInstanceOpenTime();
        
        bool IsPrincipalSystemOpenAndLoaded();

        bool IsAnyPrincipalSystemAvailable();

        IPrincipalSystemInstances GetPrincipalSystemInstances();

        // The Vision System Provider require's Server to be open to work correctly. This meant
        // the original design of a single first time register call (that had The calling SP performing 
        // the additional operations) failed. 
        // In order to resolve this, the CSP 
        // performs a two stage registration. The initial register call remains the responseibility
        // of the calling SP to open up the backend clinical system (Vision). The CSP then required
        // a second call to complete the registration process.
        RegistrationRoutineResult PerformFirstTimeRegisterRoutine();

        /// <summary>
        /// Fails until a provider has been registered.
        /// </summary>
        WrappedResult<IPrincipalSystemApi> GetRegisteredProvider();
        PrincipalSystemFeatureState IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature, PatientIdentity patientIdentity);
        PrincipalSystemFeatureSupportType IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature);
        
        /// <summary>
        /// Returns the first result that passes fnIsSuccess, or the default if none does.
        /// </summary>
        T GetFirstOrDefaultResult<T>(System.Func<IPrincipalSystemApi, T> fnSelect, System.Func<T,bool> fnIsSuccess);

        /// <summary>
        /// T must derive from Result, so a failure comes back as a value.
        /// </summary>
        T PerformOnProvider<T>(System.Func<IPrincipalSystemApi, T> fnPerform) where T : Result;

        /// <summary>
        /// Used to signify that the users settings that would affect the Clinical system API have changed.
        /// This could mean that the API should preform a connection or system restart on next poll
        /// </summary>
        void ResetOnSettingsChange();
        Task<Result> RestartSystemProvider();
        void RegisterUserSelectedOrganisation(IPrincipalSystemOrganisation organisation, IPrincipalSystemUser user, ImmutableArray<valviRel.Shared.Classes.Feature> features, bool tryConnectToLocalSystems);

        /// <summary>
        /// Lists instances for every supported system type, not only the one registered.
        /// </summary>
        ImmutableArray<(PrincipalSystemType systemType, IPrincipalSystemInstances systemInstances)> GetAllSystemInstances();
    }
}
