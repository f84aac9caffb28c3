/*
 * Records whether the user behind an analytics event was logged in.
 */
namespace Valvirel.Library.Extensions.Analytics;

public enum EventUserLoggedInStatus
{
    LoggedIn,
    NotLoggedIn,
}
