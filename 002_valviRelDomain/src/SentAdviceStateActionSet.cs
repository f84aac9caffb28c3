/*
 * Records the send history of each advice type as an immutable dictionary from type to an ordered
 * list of (status, result) pairs. The queries read the latest status, the first Sent result, or
 * whether any send was attempted. WithUpdate returns the same set when the status repeats the
 * latest one, and a new set with the pair appended otherwise. ActionTypeSuccess pairs an advice
 * type with a success flag, and MapFromResult also copies the wrapped send result.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Valvirel.PatientMessaging.PublicDto;

namespace valviRel.Domain
{
    public class ActionTypeSuccess
    {
        public static ActionTypeSuccessWithResult MapFromResult(AdviceType adviceType,
            WrappedResult<SendAdviceResult> result)
        {
            return new ActionTypeSuccessWithResult(adviceType, result.Success, result.Result);
        }

        public ActionTypeSuccess(AdviceType adviceType, bool success)
        {
            AdviceType = adviceType;
            Success = success;
        }

        public AdviceType AdviceType { get; }
        public bool Success { get; }
    }

    public class ActionTypeSuccessWithResult : ActionTypeSuccess
    {
        public ActionTypeSuccessWithResult(AdviceType adviceType, bool success, SendAdviceResult result) : base(
            adviceType, success)
        {
            Result = result;
        }

        public SendAdviceResult Result { get; }
    }

    public class SentAdviceStateActionSet
    {
        /// <summary>
        /// Each list is kept in the order of its updates, so its last element is the latest status.
        /// </summary>
        private readonly ImmutableDictionary<AdviceType,
            ImmutableList<(SentAdviceStatus status, SendAdviceResult actionStatus)>> _mapAdviceStatus;

        public SentAdviceStateActionSet(
            ImmutableDictionary<AdviceType,
                ImmutableList<(SentAdviceStatus status, SendAdviceResult actionStatus)>> mapAdviceStatus)
        {
            _mapAdviceStatus = mapAdviceStatus;
        }

        /// <summary>
        /// Returns null when the type has no entry or its list is empty.
        /// </summary>
        public SentAdviceStatus? TryGetLastStatus(AdviceType type)
        {
            var lastSet = _mapAdviceStatus.TryGet(type);
            if (lastSet == null)
            {
                return null;
            }

            var lastEvent = lastSet.LastOrDefaultStruct();
            if (lastEvent == null)
            {
                return null;
            }

            return lastEvent.Value.status;
        }

        /// <summary>
        /// Returns the result of the first Sent entry, not the latest one, and null when there is
        /// none.
        /// </summary>
        public SendAdviceResult TryGetSentSuccess(AdviceType advice)
        {
            var list = _mapAdviceStatus.TryGet(advice);
            var find = list?.FirstOrDefault(x => x.status == SentAdviceStatus.Sent);
            return find?.actionStatus;
        }

        /// <summary>
        /// Only Sent and ErrorSending count as attempts; None and NeverSent do not.
        /// </summary>
        public bool HasEverAttemptedSend(AdviceType advice)
        {
            return _mapAdviceStatus.TryGet(advice)?.Any(x => _SendEverAttempted(x.status)) ?? false;
        }

        /// <summary>
        /// Example: with a history of [Sent], another Sent returns this same set and its result is
        /// dropped, while ErrorSending returns a new set holding [Sent, ErrorSending].
        /// </summary>
        public SentAdviceStateActionSet WithUpdate(AdviceType advice, SentAdviceStatus status,
            SendAdviceResult result)
        {
            var existingOutcome =
                _mapAdviceStatus.TryGet(advice) ?? ImmutableList<(SentAdviceStatus status, SendAdviceResult actionStatus)>.Empty;
            return _ContinueExisting() ?? _ContinueNewSent() ?? this;

            // local functions

            SentAdviceStateActionSet? _ContinueExisting()
            {
                if (!existingOutcome.Any() || existingOutcome.Last().status != status)
                {
                    return null;
                }
                return this;
            }

            SentAdviceStateActionSet? _ContinueNewSent()
            {
                return new SentAdviceStateActionSet(_mapAdviceStatus.SetItem(advice, existingOutcome.Add((status, result))));
            }
        }

        /// <summary>
        /// Any status value outside the four listed here throws ArgumentOutOfRangeException.
        /// </summary>
        private static bool _SendEverAttempted(SentAdviceStatus type)
        {
            return type switch
            {
                SentAdviceStatus.None => false,
                SentAdviceStatus.NeverSent => false,
                SentAdviceStatus.Sent => true,
                SentAdviceStatus.ErrorSending => true,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// A shared starting set with no history; updates never change it and return new sets
        /// instead.
        /// </summary>
        public static SentAdviceStateActionSet Empty { get; } =
            new SentAdviceStateActionSet(ImmutableDictionary<AdviceType, ImmutableList<(SentAdviceStatus status, SendAdviceResult actionStatus)>>.Empty);
    }
}
