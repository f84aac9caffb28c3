/*
 * Keeps a command type that still loads from stored data but no longer changes anything: applying
 * it fails on a missing entry and otherwise reports NoChange.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    [Obsolete("No longer support for command - kept to allow old persistent state to deserialize")]
    public class SetDecisionSupportDataContentCommand : ItemContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.SetDecisionSupportData;

        public SetDecisionSupportDataContentCommand(string id) : base(id)
        {
        }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            return _PerformOnExisting(model, 
                found =>
                    {
                        // The check always returns NoChange, so the update step below never runs.
                        return ContentCommandProcessResult.NoChange(this, model, "Decision Data identical");
                    },
                (found, entries) =>
                {
                    // Returns the list unchanged; it is not reached because of the check above.
                    return entries;
                });
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            string title = _FindItem(model)?.Title ?? Id;
            // Both sides show a placeholder, as the command carries no data to display.
            return _CreateCommandDescription($@"Update decision support for '{title}'", "<bulk set>", "<bulk set>");
        }
    }
}
