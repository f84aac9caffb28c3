/*
 * Converts a domain delay result into a delay time plus hover text for display.
 */
using valviRel.Domain;

namespace valviRel.ServiceLayer.Entities
{
    public class OutOfHoursDelayResult
    {
        public static OutOfHoursDelayResult CreateFromDomain(DelayResult delayResult)
        {
            // DelayTime is copied unchanged, and only the reason is turned into text.
            return new OutOfHoursDelayResult(delayResult.DelayTime, _GetDelayText(delayResult.Reason));
        }

        private static string _GetDelayText(DelayReason delayResultReason)
        {
            switch (delayResultReason)
            {
                case DelayReason.OutOfHours:
                    return "Out of hours delay";
                case DelayReason.Weekend:
                    return "Weekend delay";
                case DelayReason.BankHoliday:
                    return "Bank holiday delay";
                default:
                    // Any reason other than out of hours, weekend or bank holiday throws here, so
                    // a new DelayReason member makes CreateFromDomain throw until it has its own
                    // case.
                    throw new System.ArgumentOutOfRangeException(nameof(delayResultReason), delayResultReason, null);
            }
        }

        public OutOfHoursDelayResult(System.DateTime delayTime, string delayHoverText)
        {
            DelayTime = delayTime;
            DelayHoverText = delayHoverText;
        }

        public System.DateTime DelayTime { get; }
        public string DelayHoverText { get; }
    }
}
