using System.Collections.Immutable;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Entities;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces
{
    /// <summary>
    /// Read side of reason-for-calling content used during live reception work.
    /// </summary>
    public interface IReceptionStreamWorkflowService
    {
        /// <summary>
        /// As we may be switching in and out of a search query, adding this here to keep the cache populated
        /// </summary>
        ImmutableArray<ReasonForCalling> GetReasonsForCalling(string search);
        /// <summary>
        /// Builds a display item from a reason reference.
        /// </summary>
        ReasonForCalling BuildReasonItem(IReasonForCalling reason);
    }
}
