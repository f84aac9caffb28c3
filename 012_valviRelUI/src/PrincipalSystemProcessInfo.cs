/*
 * Immutable pairing of a PrincipalSystemType with process ids; both are set once in the
 * constructor and can only be read afterwards.
 */
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI
{
    public class PrincipalSystemProcessInfo
    {
        public PrincipalSystemProcessInfo(PrincipalSystemType type, ImmutableArray<int> processIds)
        {
            Type = type;
            ProcessIds = processIds;
        }

        public PrincipalSystemType Type { get; }
        public ImmutableArray<int> ProcessIds { get; }
    }
}
