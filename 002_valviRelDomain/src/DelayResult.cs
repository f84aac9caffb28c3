/*
 * Pairs a delay time with its reason. The private constructor means values come from Create or
 * from CreateOutOfHours, which fixes the reason to OutOfHours.
 */
using System;

namespace valviRel.Domain
{
    public struct DelayResult
    {
        public static DelayResult CreateOutOfHours(DateTime delayTime) => new DelayResult(delayTime, DelayReason.OutOfHours);
        public static DelayResult Create(DateTime delayTime, DelayReason reason) => new DelayResult(delayTime, reason);

        private DelayResult(DateTime delayTime, DelayReason reason)
        {
            DelayTime = delayTime;
            Reason = reason;
        }

        public DateTime DelayTime { get; }
        public DelayReason Reason { get; }
    }
}
