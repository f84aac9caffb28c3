/*
 * Warning rule that returns a warning with a help link whenever EmailHelper.IsNhsUkEmail is true,
 * and no warning otherwise.
 */
using System;
using valviRel.Shared.Classes;

namespace valviRel.UI.ExternalEmail.ValidationRules
{
    public class NhsUkEmailWarning : IWarningRule
    {
        public WarningResult Check(string value)
        {
            return !EmailHelper.IsNhsUkEmail(value)
                ? WarningResult.None()
                : WarningResult.Warn(
                    new WarningWithLink("Email address may not be secure.",
                        "Learn about NHS accredited emails.",
                        new Uri("https://help.vendor.example/en/articles/secure-email-who-can-i-email")));
        }
    }
}
