/*
 * Defines a small closed set of help actions that callers tell apart by Type. BoundHelpAction
 * wraps a delegate to invoke. EmasGuideAction and TroubleshootingAction carry no data and are
 * exposed as single shared instances behind private constructors.
 */
using System;

namespace valviRel.ServiceLayer.Entities
{
    public abstract class HelpAction
    {
        public enum ResolveType
        {
            None,
            BoundAction,
            EmasGuide,
            Troubleshooting,
        }

        public abstract ResolveType Type { get; }
    }

    public class BoundHelpAction : HelpAction
    {
        public override ResolveType Type { get; } = ResolveType.BoundAction;

        private BoundHelpAction(Action launch)
        {
            Launch = launch;
        }

        public Action Launch { get; }

        public static BoundHelpAction FromAction(Action action) => new BoundHelpAction(action);
    }

    public class EmasGuideAction : HelpAction
    {
        public override ResolveType Type { get; } = ResolveType.EmasGuide;

        /// <summary>
        /// The private constructor makes this the only instance, so the action can be recognised by
        /// reference as well as by Type.
        /// </summary>
        public static EmasGuideAction Instance { get; } = new EmasGuideAction();

        private EmasGuideAction() { }
    }

    public class TroubleshootingAction : HelpAction
    {
        public override ResolveType Type { get; } = ResolveType.Troubleshooting;

        public static TroubleshootingAction Instance { get; } = new TroubleshootingAction();

        private TroubleshootingAction() { }
    }
}
