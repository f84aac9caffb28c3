/*
 * Outcome of a registration attempt: either the shared Success, which has no errors, or a failure
 * built by Failed.
 */
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    public class RegistrationResult
    {
        public static RegistrationResult Success { get; } = new RegistrationResult(true, ImmutableArray<RegistrationErrorType>.Empty);
        public static RegistrationResult Failed(ImmutableArray<RegistrationErrorType> errors)
        {
            // Failed accepts an empty error list, so RegisterSuccess, not Errors, is what marks a
            // failure.
            return new RegistrationResult(false, errors);
        }

        private RegistrationResult(bool registerSuccess, ImmutableArray<RegistrationErrorType> errors)
        {
            RegisterSuccess = registerSuccess;
            Errors = errors;
        }

        public bool RegisterSuccess { get; }
        public ImmutableArray<RegistrationErrorType> Errors { get; }
    }
}
