/*
 * Records server analytics when a healthcare professional changes patient-triage settings in the
 * portal, either suspending requests or editing working hours. Both methods set eventVersion 1,
 * healthcare professional and logged in by hand, then send an update event through the inherited
 * _Track under Contexts.Portal. For working hours, _CreateAnalyticForDay flattens each weekday and
 * the bank-holiday entry into a five-string array. Every day therefore appears as a property
 * whether or not the request included it.
 */
using System.Linq;
using JetBrains.Annotations;

namespace Valvirel.Library.Extensions.Analytics;

public class AnalyticsPortalTracker : AnalyticsTrackerWithContextBase
{
    public AnalyticsPortalTracker(IAnalyticsTracker tracker)
        : base(tracker, Contexts.Portal)
    {
    }

    [AnalyticsTracked]
    public void TrackPatientTriageSettingSuspend(
        int? organisationId,
        string requestReason,
        string newDisableuntilUtcDateTime,
        string oldDisableUntilUtcDateTime,
        bool? requestAllowAdminRequests,
        string requestComment)
    {
        // The old and new suspension end times are passed through as the caller's strings,
        // unparsed. A null organisationId or allowAdminRequests is sent as given.
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.PatientTriageSettingSuspend, EventAction.Update),
            AnalyticsProperties.Empty
                .AddContextlessProperty("eventVersion", 1)
                .AddContextlessProperty("eventUserType", EventUserType.HealthcareProfessional)
                .AddContextlessProperty("userIsLoggedIn", true)
                .AddProperty(Properties.HasError, false)
                .AddContextlessProperty("reason", requestReason)
                .AddContextlessProperty("comment", requestComment)
                .AddContextlessProperty("oldDisableUntilTimestampUtc", oldDisableUntilUtcDateTime)
                .AddContextlessProperty("newDisableUntilTimestampUtc", newDisableuntilUtcDateTime)
                .AddContextlessProperty("allowAdminRequests", requestAllowAdminRequests)
                .AddRudderStackUserOrganisationId(organisationId)
        );
    }

    [AnalyticsTracked]
    public void TrackPatientTriageSettingWorkingHours(
        int? organisationId,
        WorkingHoursAnalytics workingHoursSettingRequest)
    {
        // Each day is looked up with SingleOrDefault, which yields null when the day is absent and
        // throws when the list holds the same day twice. The WorkingHours list must therefore have
        // at most one entry per DayOfWeek.
        _Track(
            UserAnalyticsEvent.CreateForServer(EventObjectName.PatientTriageSettingWorkingHour, EventAction.Update),
            AnalyticsProperties.Empty
                .AddContextlessProperty("eventVersion", 1)
                .AddContextlessProperty("eventUserType", EventUserType.HealthcareProfessional)
                .AddContextlessProperty("userIsLoggedIn", true)
                .AddProperty(Properties.HasError, false)
                .AddContextlessProperty("AllowAdminOutOfHours", workingHoursSettingRequest.AllowAdminOutOfHours)
                .AddContextlessProperty("SuspendRequestsOutOfHours",
                    workingHoursSettingRequest.SuspendRequestsOutOfHours)
                .AddContextlessProperty("ExcludeAdminFromLimit", workingHoursSettingRequest.ExcludeAdminFromLimit)
                .AddProperty("Monday",
                    _CreateAnalyticForDay(
                        workingHoursSettingRequest.WorkingHours.SingleOrDefault(x => x.Day == System.DayOfWeek.Monday)))
                .AddProperty("Tuesday",
                    _CreateAnalyticForDay(
                        workingHoursSettingRequest.WorkingHours.SingleOrDefault(x => x.Day == System.DayOfWeek.Tuesday)))
                .AddProperty("Wednesday",
                    _CreateAnalyticForDay(
                        workingHoursSettingRequest.WorkingHours.SingleOrDefault(x =>
                            x.Day == System.DayOfWeek.Wednesday)))
                .AddProperty("Thursday",
                    _CreateAnalyticForDay(
                        workingHoursSettingRequest.WorkingHours.SingleOrDefault(x => x.Day == System.DayOfWeek.Thursday)))
                .AddProperty("Friday",
                    _CreateAnalyticForDay(
                        workingHoursSettingRequest.WorkingHours.SingleOrDefault(x => x.Day == System.DayOfWeek.Friday)))
                .AddProperty("Saturday",
                    _CreateAnalyticForDay(
                        workingHoursSettingRequest.WorkingHours.SingleOrDefault(x =>
                            x.Day == System.DayOfWeek.Saturday)))
                .AddProperty("Sunday",
                    _CreateAnalyticForDay(
                        workingHoursSettingRequest.WorkingHours.SingleOrDefault(x => x.Day == System.DayOfWeek.Sunday)))
                .AddProperty("Bank Holidays", _CreateAnalyticForDay(workingHoursSettingRequest.BankHolidayWorkingHours))
                .AddRudderStackUserOrganisationId(organisationId)
        );
    }

    /// <summary>
    /// Returns five strings in this order: the state text, From, To, whether a limit is set as
    /// "True" or "False", and the limit. A missing day yields ["Open", "", "", "False", ""].
    /// Otherwise the first item is "Open" when To has a value and "Closed" when it does not.
    /// </summary>
    private string[] _CreateAnalyticForDay(WorkingHours day)
    {
        if (day is null)
        {
            return ["Open", "", "", "False", ""];
        }

        var isClosed = day.To.HasValue ? "Open" : "Closed";
        var from = day.From.ToString();
        var to = day.To.ToString();
        // limitSet comes from a null check, not from the limit's value, so any non-null limit,
        // zero included, reports "True".
        var limitSet = day.Limit != null;
        var limitValue = day.Limit.ToString();
        return [isClosed, from, to, limitSet.ToString(), limitValue];
    }
}
