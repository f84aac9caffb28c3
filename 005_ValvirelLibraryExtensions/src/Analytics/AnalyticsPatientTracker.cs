
namespace Valvirel.Library.Extensions.Analytics;

/// <summary>   Tracks Patient analytics.  </summary>
public class AnalyticsPatientTracker : AnalyticsTrackerWithContextBase
{
    /// <summary>   Constructor.    </summary>
    /// <param name="tracker">  The tracker. </param>
    public AnalyticsPatientTracker(IAnalyticsTracker tracker)
        : base(tracker, Contexts.Patient)
    {
    }

    /// <summary>   Tracks when a user searches for a patient using details. </summary>
    /// <param name="origin">    Where the search was initiated </param>
    public void TrackSearchForPatient(string origin)
    {
        // The patient search, match change and match confirm methods send only the origin, each
        // under its own event.
        var properties = AnalyticsProperties.Empty
            .AddProperty("Origin", origin);

        _Track(Events.SearchForPatient, properties);
    }

    /// <summary>   Tracks when a user confirms a patient using details. </summary>
    /// <param name="origin">    Where the match was initiated from </param>
    public void TrackChangeMatchCandidate(string origin)
    {
        var properties = AnalyticsProperties.Empty
            .AddProperty("Origin", origin);

        _Track(Events.ChangeMatchCandidate, properties);
    }

    /// <summary>   Tracks when a user confirms a patient using details. </summary>
    /// <param name="origin">    Where the match was initiated from </param>
    public void TrackMatchPatientConfirmed(string origin)
    {
        var properties = AnalyticsProperties.Empty
            .AddProperty("Origin", origin);

        // Shares the match-confirm summary with TrackChangeMatchCandidate but sends a different
        // event.
        _Track(Events.ConfirmPatientMatch, properties);
    }
}
