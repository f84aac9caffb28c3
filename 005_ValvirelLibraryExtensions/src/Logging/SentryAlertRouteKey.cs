/*
 * Holds one constant key string, "SentryAlertRoute", which matches the enum's type name.
 */
namespace Valvirel.Library.Extensions.Logging;

public static class SentryAlertRouteKey
{
    public const string Key = "SentryAlertRoute";
}
