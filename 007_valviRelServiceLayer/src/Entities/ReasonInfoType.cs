using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// None has no description; the others show as the given labels.
    /// </summary>
    public enum ReasonInfoType
    {
        None,
        [EnumDescription("Comment")]
        Comment,
        [EnumDescription("Appropriate staff or service")]
        Appropriate,
        [EnumDescription("Not appropriate")]
        NotAppropriate,
        /// <summary>
        /// A section of plain text, shown without a heading.
        /// </summary>
        Text
    }
}
