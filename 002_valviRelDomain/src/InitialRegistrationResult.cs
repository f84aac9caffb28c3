/*
 * Reports whether initial registration succeeded and, if not, which ErrorType values explain why.
 * Success is one shared instance with an empty error list, while Failed builds a fresh instance
 * from whatever errors are passed.
 */
using System.Collections.Immutable;

namespace valviRel.Domain
{
    public class InitialRegistrationResult
    {
        public static InitialRegistrationResult Success { get; } = new InitialRegistrationResult(true, ImmutableArray<ErrorType>.Empty);

        /// <summary>
        /// Called with no arguments, this still yields a failure, with an empty error list.
        /// Duplicates are kept in the order given.
        /// </summary>
        public static InitialRegistrationResult Failed(params ErrorType[] errors) => 
            new InitialRegistrationResult(false, errors.ToImmutableArray());

        private InitialRegistrationResult(bool registerSuccess, ImmutableArray<ErrorType> errors)
        {
            RegisterSuccess = registerSuccess;
            Errors = errors;
        }

        public bool RegisterSuccess { get; }
        public ImmutableArray<ErrorType> Errors { get; }

        /// <summary>
        /// None is the zero value, so a default ErrorType reads as None rather than as a real
        /// error.
        /// </summary>
        public enum ErrorType
        {
            None,
            AltatecNotRunning,
            AltatecBrokenInstance,
            AltatecMultipleInstances,
            EmasManagerPermissions,
            InvalidOrganisationCdb,
            AltatecNotLoggedIn,
            SystmOneNotRunning,
            SystmOneOtherUserHasOpen,
            SystmOneNotLoggedIn,
            SystmOneApproveIntegration,
            SystmOneUnblockIntegration,
            SystmOneBrokenInstance,
            SystmOneCannotConnectToCurrentInstance,
            VisionNotRunning,
            VisionLoginError,
            RegisteredButNoApiAccess,
            WrongPartnerKey,
            NotOdsCodeOfLicenceHolderInAltatec,
            ProblemSendingRequestToAltatec,
            OtherInternalProblem,
            InvalidPartnerSystemState,
            InitialRegistrationFailure,
            AltatecGPServiceNeedsRestarting,
            BadApiSettings,
            BadOdsCode
        }
    }
}
