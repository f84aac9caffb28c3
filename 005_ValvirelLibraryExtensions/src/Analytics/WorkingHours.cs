/*
 * Read-only limit and time range, each nullable. The constructor takes limit first, before from
 * and to.
 */
namespace Valvirel.Library.Extensions.Analytics;

public class WorkingHours
{
    public int? From { get; }
    public int? To { get; }
    public int? Limit { get; }

    public WorkingHours(int? limit, int? from, int? to)
    {
        From = from;
        To = to;
        Limit = limit;
    }
}
