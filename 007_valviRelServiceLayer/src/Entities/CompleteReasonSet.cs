/*
 * Pairs a list of reasons for calling with a flag that records whether the set came from an eager
 * change; the class has no logic.
 */
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    public class CompleteReasonSet
    {
        public CompleteReasonSet(ImmutableArray<ReasonForCalling> reasons, bool fromEagerChange)
        {
            Reasons = reasons;
            FromEagerChange = fromEagerChange;
        }

        public ImmutableArray<ReasonForCalling> Reasons { get; }
        public bool FromEagerChange { get; }
    }
}
