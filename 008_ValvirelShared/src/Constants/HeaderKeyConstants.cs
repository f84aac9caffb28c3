/*
 * Collects HTTP header names, application display names, an auth key name and the identity cookie
 * name as const strings. HTTP compares header field names case-insensitively, so mixing kebab-case
 * and Pascal-case keys here does not affect matching.
 */
namespace valviRel.Shared.Constants;

public static class HeaderKeyConstants
{
    public const string AppName = "app-name";
    public const string AppVersion = "app-version";
    public const string ValvirelCorrelationId = "ValvirelCorrelationId";
    public const string ValvirelPrNumber = "ValvirelPrNumber";
    public const string ValvirelCallingContext = "ValvirelCallingContext";
    public const string ValvirelRetryAttempt = "ValvirelRetryAttempt";
    public const string ClientSessionId = "client-session-id";
    public const string LocalTimestamp = "local-timestamp";
    public const string MachineId = "machine-id";
    public const string DeviceId = "X-Device-Id";
    public const string UserAgent = "User-Agent";

    /// <summary>
    /// These are display names rather than header keys. Their capitalisation of the product name
    /// varies, which matters to any ordinal string comparison.
    /// </summary>
    public const string ChainAppName = "valviRel Chain";
    public const string UpdaterAppName = "valviRel Updater";
    public const string ClinicianWebAppName = "Valvirel Web";
    public const string FloreyWebAppName = "Valvirel Florey";
    public const string PatientWebAppName = "Valvirel Patient Portal";

    public const string AuthKey = "auth-key";

    public const string Md5Content = "Content-MD5";

    /// <summary>
    /// This equals the default application cookie name of ASP.NET Core Identity, so it stays
    /// correct only while that cookie keeps its default name.
    /// </summary>
    public const string IdentityCookieName = ".AspNetCore.Identity.Application";

    /// <summary>
    /// A server sends Accept-Ranges with the value bytes to advertise that it supports HTTP
    /// byte-range requests.
    /// </summary>
    public const string AcceptRangesKey = "Accept-Ranges";
    public const string AcceptRangesBytes = "bytes";
}
