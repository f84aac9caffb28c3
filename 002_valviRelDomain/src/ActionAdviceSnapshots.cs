/*
 * Keeps an immutable, ordered history of action results, each paired with the advice it produced.
 * WithNext returns a new instance and leaves the old one unchanged, so callers start from Empty
 * and carry the returned value forward. The two readers look back from the end: one finds the last
 * successful action, the other the last advice type.
 */
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class ActionAdviceSnapshots
    {
        public static ActionAdviceSnapshots Empty { get; } =
            new ActionAdviceSnapshots(ImmutableArray<(ActionTypeSuccess Info, WrappedResult<PatientAdviceStatus> Advice)>.Empty);

        private readonly ImmutableArray<(ActionTypeSuccess Info, WrappedResult<PatientAdviceStatus> Advice)> _snapshots;

        private ActionAdviceSnapshots(ImmutableArray<(ActionTypeSuccess Info, WrappedResult<PatientAdviceStatus> Advice)> snapshots)
        {
            _snapshots = snapshots;
        }

        /// <summary>
        /// A copy with the pair added last.
        /// </summary>
        public ActionAdviceSnapshots WithNext(ActionTypeSuccess info, WrappedResult<PatientAdviceStatus> advice) =>
            new ActionAdviceSnapshots(_snapshots.Add((info, advice)));

        /// <summary>
        /// If no pair has Success set, LastOrDefault yields the default tuple, so this returns the
        /// default value of ActionTypeSuccess.
        /// </summary>
        public ActionTypeSuccess GetLatestActionSuccess() =>
            _snapshots.LastOrDefault(x => x.Info.Success).Info;

        /// <summary>
        /// Unlike the method above, this ignores Success and reads the advice type of the newest
        /// pair.
        /// </summary>
        public AdviceType? GetLatestType() => _snapshots.Select(x => x.Info.AdviceType).LastOrDefaultStruct();
    }
}
