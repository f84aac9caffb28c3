/*
 * WPF validation rule that rejects a well-formed email address as insecure only when
 * EmailHelper.IsNhsUkEmail is false and the callback given at construction also returns false for
 * it.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using valviRel.Shared.Classes;

namespace valviRel.UI.ExternalEmail.ValidationRules
{
    public class IsSecureEmailAddressRule : ValidationRule
    {
        private readonly Func<string, bool> _isSecureEmailFn;

        public IsSecureEmailAddressRule(Func<string, bool> isSecureEmailFn)
        {
            _isSecureEmailFn = isSecureEmailFn;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!(value is string emailAddress))
            {
                throw new ArgumentException("Can only validate strings");
            }

            // Malformed addresses pass this rule and are left to the format rule. Because && stops
            // at the first false, the callback runs only for well-formed addresses that fail the
            // IsNhsUkEmail check.
            return EmailHelper.IsValidEmailAddress(emailAddress) && !EmailHelper.IsNhsUkEmail(emailAddress) && !_isSecureEmailFn(emailAddress)
                ? new ValidationResult(false, "This email address is not secure")
                : ValidationResult.ValidResult;
        }
    }
}
