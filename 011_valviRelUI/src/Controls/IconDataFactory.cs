using System.Collections.Generic;

namespace valviRel.UI.Controls
{
    /// <summary>
    /// The path markup of each IconKind. The first commit holds none of the icons' drawings, so the
    /// index is empty and every Icon draws nothing, as the control does for an unknown Kind.
    /// </summary>
    internal static class IconDataFactory
    {
        public static IReadOnlyDictionary<IconKind, string> Create() => new Dictionary<IconKind, string>();
    }
}
