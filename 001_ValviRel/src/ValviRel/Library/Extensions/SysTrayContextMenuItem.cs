/*
 * A system tray menu entry that has an action, child entries, or both.
 */
using System;
using System.Collections.Generic;

namespace Valvirel.Library.Extensions
{
    public class SysTrayContextMenuItem
    {
        public SysTrayContextMenuItem(Action fnOnAction)
            : this(fnOnAction, null)
        { }

        public SysTrayContextMenuItem(IReadOnlyList<SysTrayContextMenuItem> children)
            : this(null, children)
        { }

        public SysTrayContextMenuItem(Action fnOnAction, IReadOnlyList<SysTrayContextMenuItem> children)
        {
            FnOnAction = fnOnAction;
            // A null child list becomes an empty array, so Children is never null.
            Children = children ?? new SysTrayContextMenuItem[0];

            // An entry with no action and no children is rejected, so every entry can either be
            // clicked or opened.
            if (FnOnAction == null && Children.Count == 0)
            {
                throw new Exception($"At least one of {nameof(FnOnAction)} / {nameof(children)} must be specified");
            }
        }

        public Action FnOnAction { get; }
        public IReadOnlyList<SysTrayContextMenuItem> Children { get; }
    }
}
