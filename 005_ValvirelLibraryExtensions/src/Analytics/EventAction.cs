/*
 * Action half of a server event, passed with an EventObjectName to
 * UserAnalyticsEvent.CreateForServer; these trackers use Call, Create, Update and Delete.
 */
namespace Valvirel.Library.Extensions.Analytics;

public enum EventAction
{
    Call,
    Click,
    Complete,
    Create,
    CreateFail,
    Delete,
    Enrolled,
    Load,
    LogIn,
    LogInFail,
    LogOut,
    Opened,
    Response,
    Select,
    Send,
    SlackAction,
    Update,
    Verify,
    VerifyFail,
    View,
    LoginAttempt,
    Save,
    Visit,
}
