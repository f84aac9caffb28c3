/*
 * Reports SMS delivery statistics under the "SmsStatusReport" context. It has two report shapes: a
 * five-minute rolling window that gives the percentage of messages reaching a final state within
 * fixed delays, and a one-day window with delivered and failed totals. Both build one property set
 * from the arguments and send it as a single event.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

using System;

public class AnalyticsSmsStatusReportingTracker(IAnalyticsTracker tracker) 
    : AnalyticsTrackerWithContextBase(tracker, "SmsStatusReport")
{
    /// <summary>
    /// Sends each percentage exactly as given, with no scaling or checks. Property names differ
    /// from parameter names: pcntFinalState5Secs is sent as "PcntInFinalStateAfter5Secs", and so on
    /// for each delay up to five minutes.
    /// </summary>
    public void TrackLiveStatus5MinRolling(
        DateTimeOffset generatedAt,
        string provider, 
        int totalSmsCreatedAndSent,
        double pcntInFinalState,
        double pcntFinalState5Secs,
        double pcntFinalState10Secs,
        double pcntFinalState30Secs,
        double pcntFinalState1Mins,
        double pcntFinalState2Mins,
        double pcntFinalState5Mins)
    {
        // GeneratedAt marks when the report was made, separate from the rolling window it covers.
        _Track(Events.SmsStatusReport5MinRollingWindow,
            AnalyticsProperties.Empty
                .AddProperty("GeneratedAt", generatedAt)
                .AddProperty("Provider", provider)
                .AddProperty("TotalSmsCreatedAndSent", totalSmsCreatedAndSent)
                .AddProperty("PcntInFinalState", pcntInFinalState)
                .AddProperty("PcntInFinalStateAfter5Secs", pcntFinalState5Secs)
                .AddProperty("PcntInFinalStateAfter10Secs", pcntFinalState10Secs)
                .AddProperty("PcntInFinalStateAfter30Secs", pcntFinalState30Secs)
                .AddProperty("PcntInFinalStateAfter1Mins", pcntFinalState1Mins)
                .AddProperty("PcntInFinalStateAfter2Mins", pcntFinalState2Mins)
                .AddProperty("PcntInFinalStateAfter5Mins", pcntFinalState5Mins)
        );
    }

    /// <summary>
    /// Sends the period bounds, counts and percentages as given. The percentages are not recomputed
    /// from the totals and are not checked against them.
    /// </summary>
    public void Track1DayRolling(
        DateTimeOffset generatedAt,
        DateTimeOffset periodStart,
        DateTimeOffset periodEnd,
        string provider,
        int totalSmsCreatedAndSent,
        int totalDelivered,
        int totalFailed,
        double percentDelivered,
        double percentFailed)
    {
        _Track(Events.SmsStatusReport1DayRollingWindow,
            AnalyticsProperties.Empty
                .AddProperty("GeneratedAt", generatedAt)
                .AddProperty("PeriodStart", periodStart)
                .AddProperty("PeriodEnd", periodEnd)
                .AddProperty("Provider", provider)
                .AddProperty("TotalSmsCreatedAndSent", totalSmsCreatedAndSent)
                .AddProperty("TotalSmsDelivered", totalDelivered)
                .AddProperty("TotalSmsFailed", totalFailed)
                .AddProperty("PcntDelivered", percentDelivered)
                .AddProperty("PcntFailed", percentFailed)
        );
    }
}
