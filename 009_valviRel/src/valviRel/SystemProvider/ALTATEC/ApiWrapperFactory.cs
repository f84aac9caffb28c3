/*
 * Builds ApiWrapper instances on demand. The constructor captures its seven dependencies in a
 * closure, and each Create call runs that closure to produce a new wrapper.
 */
using System;
using valviRel.Domain;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    public class ApiWrapperFactory : IApiWrapperFactory
    {
        /// <summary>
        /// Every wrapper made by this closure gets the same dependency objects that were given to
        /// the constructor; only the ApiWrapper itself is new on each call.
        /// </summary>
        private readonly Func<IApiWrapper> _factory;

        public ApiWrapperFactory(
            IPatientAccessSet patientAccessSet,
            IDrugProvider drugProvider,
            IReadAppSettings appSettings,
            IMedicalCodeProvider medicalCodeProvider,
            ISystemCalls systemCalls,
            ISystemProviderRegisterSuccessPersistence systemProviderRegisterSuccessPersistence,
            IAltatecCredentialsProvider altatecCredentialsProvider) =>
            _factory = () => new ApiWrapper(
                patientAccessSet,
                drugProvider,
                appSettings,
                medicalCodeProvider,
                systemCalls,
                systemProviderRegisterSuccessPersistence,
                altatecCredentialsProvider);

        public IApiWrapper Create() =>
            _factory();
    }
}
