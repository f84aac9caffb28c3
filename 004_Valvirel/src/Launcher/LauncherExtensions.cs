/*
 * Adds ForEach to any sequence; App uses it to enable or disable every button of a window at once.
 */
using System;
using System.Collections.Generic;

namespace valviRel.Launcher
{
    public static class LauncherExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> fnPerform)
        {
            foreach (var item in items)
            {
                fnPerform(item);
            }
        }
    }
}
