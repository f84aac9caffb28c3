/*
 * An immutable DescribedItem that pairs a ReasonListItemType and description text with an
 * arbitrary payload object, all set once in the constructor.
 */
using System;
using valviRel.UI.Shared;
using Serilog;

namespace valviRel.UI.Toolbar
{
    public class ReasonListItem : DescribedItem
    {
        public ReasonListItem(ReasonListItemType type, string description, object item)
        {
            Type = type;
            Description = description;
            Item = item;
        }

        public ReasonListItemType Type { get; }

        public override string Description { get; }

        public object Item { get; }
    }
}
