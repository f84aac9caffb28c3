/*
 * One section of a reason, holding an id, an info type, a heading, the entities the section refers
 * to and its detail text.
 */
using System.Collections.Immutable;
using Valvirel.Desktop.PublicDto;

namespace valviRel.ServiceLayer.Entities
{
    public class ReasonSectionInfo
    {
        public ReasonSectionInfo(string id, 
            ReasonInfoType type, 
            string heading, 
            ImmutableArray<ReasonEntityData> entityData,
            ImmutableArray<ImmutableArray<TextSegment>> details)
        {
            Id = id;
            Type = type;
            Heading = heading;
            EntityData = entityData;
            Details = details;
        }

        public string Id { get; }
        public ReasonInfoType Type { get; }
        public string Heading { get; }
        public ImmutableArray<ReasonEntityData> EntityData { get; }
        /// <summary>
        /// Nested arrays: each inner array is a sequence of text segments, and the outer array
        /// holds several such sequences in order.
        /// </summary>
        public ImmutableArray<ImmutableArray<TextSegment>> Details { get; }
    }
}
