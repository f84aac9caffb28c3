/*
 * Describes how a registration routine ended: the initial registration outcome, the registration
 * result and any follow-up API calls that failed. The private constructor means instances come
 * only from the shared Success value or the two failure factories, so each result is one of three
 * shapes.
 */
using valviRel.Domain;
using Valvirel.Library.Extensions;
using System.Collections.Immutable;

namespace valviRel.SystemProvider
{
    public class RegistrationRoutineResult
    {
        /// <summary>
        /// A single shared instance with a successful initial step, a Ready registration result and
        /// no failed follow-up calls.
        /// </summary>
        public static RegistrationRoutineResult Success { get; } =
            new RegistrationRoutineResult(InitialRegistrationResult.Success, _RegistrationResultReady(), ImmutableList<SystemProviderResult<Unit>>.Empty);

        private static SystemProviderResult<RegistrationResult> _RegistrationResultReady() => SystemProviderResult.Create(Domain.RegistrationResult.Ready);

        /// <summary>
        /// The failed-calls list is left empty because the follow-up calls only apply once
        /// registration has reached Ready.
        /// </summary>
        public static RegistrationRoutineResult FromRegistrationFailed
                            (InitialRegistrationResult initialRegistrationResult, SystemProviderResult<RegistrationResult> registrationResult) =>
            new RegistrationRoutineResult(initialRegistrationResult, registrationResult, ImmutableList<SystemProviderResult<Unit>>.Empty);

        /// <summary>
        /// Registration itself counts as Ready here, and the failure is carried only by the list of
        /// follow-up calls that did not succeed.
        /// </summary>
        public static RegistrationRoutineResult FromPostRegisterApiCallsFailed
                (InitialRegistrationResult initialRegistrationResult, ImmutableList<SystemProviderResult<Unit>> postRegisterFailedCalls) =>
            new RegistrationRoutineResult(initialRegistrationResult, _RegistrationResultReady(), postRegisterFailedCalls);

        private RegistrationRoutineResult(InitialRegistrationResult initialRegistrationResult,
            SystemProviderResult<RegistrationResult> registrationResult, ImmutableList<SystemProviderResult<Unit>> postRegisterFailedCalls)
        {
            InitialRegistrationResult = initialRegistrationResult;
            RegistrationResult = registrationResult;
            PostRegisterFailedCalls = postRegisterFailedCalls;
        }

        public InitialRegistrationResult InitialRegistrationResult { get; }
        public SystemProviderResult<RegistrationResult> RegistrationResult { get; }
        public ImmutableList<SystemProviderResult<Unit>> PostRegisterFailedCalls { get; }
    }
}
