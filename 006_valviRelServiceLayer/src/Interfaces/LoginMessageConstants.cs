/*
 * Fixed user-facing texts for the sign-in flow: missing email or password, an email that fails the
 * address check, a wrong credential pair, an unreachable server and a failed magic-link request.
 */
namespace valviRel.ServiceLayer.Interfaces
{
    public static class LoginMessageConstants
    {
        public const string NoEmailMessage = "Please enter your email address";
        public const string NoPasswordMessage = "Please enter your password";
        public const string IncorrectEmailMessage = "Please check this is a valid NHS email address.";
        public const string IncorrectEmailOrPasswordErrorMessage = "Please check your email and/or password is correct.";
        public const string ServerProblem = "Looks like we're having trouble talking to our server. This could be caused by anti-virus. Please contact valviRel support.";
        /// <summary>
        /// Unlike the others this is a static field, not a const, so callers read its value from
        /// this class at run time instead of having it copied into their own compiled code.
        /// </summary>
        public static string SomethingWrongMagicLink = "Something went wrong requesting your magic link. Please contact support@helpdesk.example";
    }
}
