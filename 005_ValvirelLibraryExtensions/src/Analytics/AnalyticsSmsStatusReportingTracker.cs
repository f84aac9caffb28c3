/*
 * Sends two kinds of SMS delivery summary as analytics events under the "SmsStatusReport" context:
 * a five-minute rolling window and a one-day rolling window. Both methods only copy their
 * arguments into named properties. The figures are computed by the caller, and nothing here checks
 * them.
 */
using System;

namespace Valvirel.Library.Extensions.Analytics;

public class AnalyticsSmsStatusReportingTracker : AnalyticsTrackerWithContextBase
{
    public AnalyticsSmsStatusReportingTracker(IAnalyticsTracker tracker) : base(tracker, "SmsStatusReport") { }

    /// <summary>
    /// The property keys do not match the parameter names exactly. For example, pcntFinalState5Secs
    /// is stored as "PcntInFinalStateAfter5Secs", and the same pattern holds for each later time
    /// bucket, so queries must use the key names in this chain.
    /// </summary>
    public void TrackLiveStatus5MinRolling(DateTimeOffset generatedAt, string provider, int totalSmsCreatedAndSent,
                                           double pcntInFinalState, double pcntFinalState5Secs, double pcntFinalState10Secs, double pcntFinalState30Secs,
                                           double pcntFinalState1Mins,double pcntFinalState2Mins, double pcntFinalState5Mins) =>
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

    /// <summary>
    /// Totals and percentages arrive as separate arguments, so agreement between them is not
    /// enforced here, such as delivered plus failed against the total sent. totalDelivered and
    /// totalFailed are stored as "TotalSmsDelivered" and "TotalSmsFailed".
    /// </summary>
    public void Track1DayRolling(DateTimeOffset generatedAt, DateTimeOffset periodStart, DateTimeOffset periodEnd, string provider,
        int totalSmsCreatedAndSent, int totalDelivered, int totalFailed, double percentDelivered, double percentFailed) =>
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
