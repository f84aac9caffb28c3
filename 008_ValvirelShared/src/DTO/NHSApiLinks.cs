/*
 * Defines a named URL with alternate names, and a wrapper that holds an immutable list of such
 * links.
 */
using System.Collections.Immutable;

namespace valviRel.Shared.DTO
{
    public class NHSApiLink
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string[] AlternateNames { get; set; }
    }

    public class NHSApiLinks
    {
        public ImmutableArray<NHSApiLink> Links { get; set; }
    }
}
