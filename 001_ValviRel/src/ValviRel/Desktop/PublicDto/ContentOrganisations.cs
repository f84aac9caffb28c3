/*
 * Wraps an immutable list of organisations; the nullable wrapper lets the list be absent as well
 * as empty.
 */
using System.Collections.Immutable;

namespace Valvirel.Desktop.PublicDto
{
    public class ContentOrganisations
    {
        public ImmutableArray<ContentOrganisation>? Organisations { get; set; }
    }
}
