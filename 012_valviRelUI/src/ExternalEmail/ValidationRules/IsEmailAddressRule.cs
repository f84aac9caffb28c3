/*
 * WPF validation rule that marks a string as invalid when EmailHelper does not accept it as an
 * email address. It returns a message for the user to show.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using valviRel.Shared.Classes;

namespace valviRel.UI.ExternalEmail.ValidationRules
{
    public class IsEmailAddressRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null is not a string either, so a null value throws here rather than failing
            // validation.
            if (!(value is string emailAddress))
            {
                throw new ArgumentException("Can only validate strings");
            }

            return !EmailHelper.IsValidEmailAddress(emailAddress)
                ? new ValidationResult(false, "This doesn't look like a real email address, please check there are no typos.")
                : ValidationResult.ValidResult;
        }
    }
}
