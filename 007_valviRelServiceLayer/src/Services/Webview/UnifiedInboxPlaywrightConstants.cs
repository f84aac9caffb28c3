/*
 * Key names for the unified inbox Playwright test settings: enablement, credentials, base URI,
 * extra startup arguments, the Valvirel PR number and the Altatec CDB. Each key shares the
 * UnifiedInboxPlaywrightTests_ prefix.
 */
using valviRel.Shared;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.Webview
{
    public static class UnifiedInboxPlaywrightConstants
    {
        public const string EnabledKey = "UnifiedInboxPlaywrightTests_Enabled";
        public const string UsernameKey = "UnifiedInboxPlaywrightTests_Username";
        public const string PasswordKey = "UnifiedInboxPlaywrightTests_Password";
        public const string BaseUriKey = "UnifiedInboxPlaywrightTests_BaseUri";
        public const string AdditionalStartupArgs = "UnifiedInboxPlaywrightTests_AdditionalStartupArgs";
        public const string ValvirelPrNumberKey = "UnifiedInboxPlaywrightTests_ValvirelPrNumber";
        public const string AltatecCdbKey = "UnifiedInboxPlaywrightTests_AltatecCdb";
    }
}
