/*
 * A reason for calling with id, visibility, description, reason text, search terms and a
 * user-created flag.
 */
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    public interface IReasonForCalling
    {
        string Id { get; }
        bool IsVisible { get; }
        string Description { get; }
        string Reason { get; }
        /// <summary>
        /// An ImmutableArray default value has no backing array, so readers may need to handle that
        /// as well as an empty array.
        /// </summary>
        ImmutableArray<string> SearchTerms { get; }
        bool IsUserCreated { get; }
    }
}
